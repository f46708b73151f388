/*
 * Plays an Animator trigger when the object starts, then after lifeTime seconds destroys itself
 * along with the Player object whose reference matches its name. A name containing "KeyE" removes
 * Player.PlayerE and clears that field. A name containing "KeyR" does the same for PlayerR. The
 * two checks are independent, so a name containing both removes both.
 */
using UnityEngine;

public class KeyAni : MonoBehaviour
{
    public string triggerName = "Play";
    public float lifeTime = 3f; // 애니메이션 종료 시점과 맞추거나 유동적으로 설정

    void Start()
    {
        Animator anim = GetComponent<Animator>();
        if (anim != null && !string.IsNullOrEmpty(triggerName))
        {
            anim.SetTrigger(triggerName);
        }

        // Invoke looks the method up by its name string, so renaming DestroyWithLinkedObjects
        // stops the timed cleanup without any compile error.
        Invoke("DestroyWithLinkedObjects", lifeTime);
    }

    private void DestroyWithLinkedObjects()
    {
        if (Player.Instance != null)
        {
            string objName = gameObject.name;
            
            if (objName.Contains("KeyE") && Player.Instance.PlayerE != null)
            {
                Destroy(Player.Instance.PlayerE);
                // Clearing the field stops Player from keeping a reference to an object that
                // Destroy has queued for removal.
                Player.Instance.PlayerE = null;
            }
            if (objName.Contains("KeyR") && Player.Instance.PlayerR != null)
            {
                Destroy(Player.Instance.PlayerR);
                Player.Instance.PlayerR = null;
            }
        }

        Destroy(gameObject);   // 자기 자신 삭제
    }
}
