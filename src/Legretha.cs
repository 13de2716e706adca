/*
 * Shows a timed message panel driven by an Animator. ShowMessage activates the object, shows the
 * fixed tutorial label for "Tutor1" or "Tutor2" or puts any other text into messageText, then
 * fires appear and records the time. Once messageDuration has passed, Update fires disappear and
 * sets hiding. MessageDisableTrigger then deactivates the object, but only while hiding is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class Legretha : MonoBehaviour
{
    public float messageDuration;
    public Text messageText;

    // Добавил 3 лейбла для различных случаев
    public GameObject CommonText;
    public GameObject Tutor1Text;
    public GameObject Tutor2Text;

    private float messageTick;
    private Animator animator;
    private int appear;
    private int disappear;
    private int hiding;

    /// <summary>
    /// Caches the Animator and parameter hashes; both public methods call it on first use.
    /// </summary>
    private void Prepare()
    {
        animator = GetComponent<Animator>();
        appear = Animator.StringToHash("appear");
        hiding = Animator.StringToHash("hiding");
        disappear = Animator.StringToHash("disappear");
    }

    public void MessageDisableTrigger()
    {
        if (!animator)
            Prepare();
        // Ignored unless hiding is set, so it cannot switch off a message that ShowMessage has
        // just restarted.
        if (!animator.GetBool(hiding))
            return;
        animator.SetBool(hiding, false);
        gameObject.SetActive(false);
    }

    public void ShowMessage(string text)
    {
        if (!animator)
            Prepare();
        gameObject.SetActive(true);
        if (text == "Tutor1")
        {
            Tutor1Text.SetActive(true);
            Tutor2Text.SetActive(false);
            CommonText.SetActive(false);
        }
        else if (text == "Tutor2")
        {
            Tutor1Text.SetActive(false);
            Tutor2Text.SetActive(true);
            CommonText.SetActive(false);
        }
        else
        {
            Tutor1Text.SetActive(false);
            Tutor2Text.SetActive(false);
            CommonText.SetActive(true);
            this.messageText.text = text;
        }
        animator.SetTrigger(appear);
        // Clearing hiding and resetting messageTick restarts the display time even if a previous
        // message was in the middle of hiding.
        animator.SetBool(hiding, false);
        messageTick = Time.timeSinceLevelLoad;
    }

    private void Update()
    {
        if (!animator.GetBool(hiding) && Time.timeSinceLevelLoad - messageTick > messageDuration)
        {
            animator.SetTrigger(disappear);
            animator.SetBool(hiding, true);
        }
    }
}
