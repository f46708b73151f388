using UnityEngine;
public class CelAniTrigger : MonoBehaviour
{
    // 연결할 애니메이터 변수
    private Animator animator;

    // Animator 파라미터 이름 (inspector에서 설정 가능)
    public string hoverBoolName = "IsHovering";

    void Start()
    {
        // 이 게임 오브젝트의 Animator 컴포넌트 가져오기
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Unity only calls this when the object has a collider; without an Animator, hovering does
    /// nothing.
    /// </summary>
    void OnMouseEnter()
    {
        if (animator != null)
        {
            // 마우스가 들어오면 Bool 파라미터를 true로 설정 → 애니메이션 재생
            animator.SetBool(hoverBoolName, true);
        }
    }

    void OnMouseExit()
    {
        if (animator != null)
        {
            // 마우스가 벗어나면 Bool 파라미터를 false로 설정 → 애니메이션 정지/되돌림
            animator.SetBool(hoverBoolName, false);
        }
    }
}
