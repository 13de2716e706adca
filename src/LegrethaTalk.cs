/*
 * Plays a random voice clip while an animated speaker is shown. DoSpeech activates the object and
 * picks a clip, and Speak plays it and starts the timer. After the clip's length has passed,
 * Update fires disappear, and SpeechDisableTrigger then deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class LegrethaTalk : MonoBehaviour {
	public AudioClip[] speech;
	private float messageTick;
	private AudioClip currentSpeech;
	private Animator animator;
	private int appear;
	private int disappear;
	private int hiding;
	
	private void Prepare() {
		animator = GetComponent<Animator>();
		appear = Animator.StringToHash("appear");
		hiding = Animator.StringToHash("hiding");
		disappear = Animator.StringToHash("disappear");
	}
	
	public void SpeechDisableTrigger() {
		if (!animator)
			Prepare();
		if (!animator.GetBool(hiding))
			return;
		animator.SetBool(hiding, false);
		gameObject.SetActive(false);
	}
	
	public void DoSpeech() {
		// A call while the object is already shown is ignored, so the current clip is kept.
		if (gameObject.activeSelf)
			return;
		if (!animator)
			Prepare();
		gameObject.SetActive(true);
		animator.SetTrigger(appear);
		currentSpeech = speech[Random.Range(0, speech.Length)];
		// Zero means the clip has not started; Update waits until Speak records a real time.
		messageTick = 0.0f;
	}

    public void Speak() {
		if (!animator.GetBool(hiding)) {
			messageTick = Time.timeSinceLevelLoad;
        	GetComponent<AudioSource>().PlayOneShot(currentSpeech);
        }
    }
	
	private void Update() {
		if (messageTick != 0.0f)
			if (!animator.GetBool(hiding) && Time.timeSinceLevelLoad - messageTick > currentSpeech.length) {
				animator.SetTrigger(disappear);
				animator.SetBool(hiding, true);
			}
	}
}
