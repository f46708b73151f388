using UnityEngine;

/// <summary>
/// Starts the main canvas sequence when the animator leaves the state this behaviour is attached
/// to.
/// </summary>
public class OnLinkAnimEnd : StateMachineBehaviour
{
    // 상태가 종료될 때(Exit) 실행되는 함수
    public override void OnStateExit(
        Animator animator,
        AnimatorStateInfo stateInfo,
        int layerIndex)
    {
        // 씬에서 MainCanvasUI 컴포넌트를 가진 객체 찾기
        MainCanvasUI canvasUI = Object.FindObjectOfType<MainCanvasUI>();

        if (canvasUI != null)
        {
            canvasUI.StartSequence();   // 시퀀스 시작
        }
    }
}
