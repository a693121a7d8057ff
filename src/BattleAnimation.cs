/*
 * Plays a battle effect over a fighter by hiding the fighter's own sprite and showing a copy on
 * this object, driven by this object's Animator and, in PlayAsyncOn, by a coroutine that steps
 * through frames listed in an animlist text file. PlayAsyncOn records the start time and the
 * source renderer, and WaitForFinish or WaitAsyncForFinish is expected after it: they wait until
 * just before Duration ends, stop the frame coroutine and hand control back to the fighter's own
 * Animator. RunOn restores the source by itself after Duration. The Playing flag is shared by
 * these paths and is what WaitForNotPlaying polls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BattleServer.Remote.Data;

public class BattleAnimation : MonoBehaviour {

	private AudioSource audioSource;
	public Transform AnimsPart;
	public Transform SpriteChild;
	public SpriteRenderer SpriteRenderer;

	public bool Persistent = false;
	public RuntimeAnimatorController NewAnimatorController;

	public float Duration = 1;
	public bool ResetAnimator = true;
	public int ReachLayer;

	/// <summary>
	/// Time.time when PlayAsyncOn began; startTimer + Duration is the end point used by the frame
	/// loop and both finish methods.
	/// </summary>
	private float startTimer;
	/// <summary>
	/// Set only by PlayAsyncOn, and read later by PlayCry, SetOrderLayer and the finish methods, so
	/// those need PlayAsyncOn to have run first.
	/// </summary>
	private SpriteRenderer sourceRenderer;

	/// <summary>
	/// Kept across calls and never reset, so a new run continues counting from the last frame;
	/// WaitAsyncForFinish passes it to the fighter's AnimatedSpriteFromTxt.
	/// </summary>
	private int currentFrame;

	private bool Playing;

	private Coroutine followAnim;


	// Use this for initialization
	void Start () {
		audioSource = GetComponent<AudioSource> ();

		// The copy is shown on the child named "Sprite"; a SpriteRenderer already assigned in the
		// inspector is kept.
		SpriteChild = transform.Find ("Sprite");
		if (SpriteRenderer == null) {
			SpriteRenderer = SpriteChild.GetComponent<SpriteRenderer> ();
		}
		if (AnimsPart == null) {
			AnimsPart = transform.Find ("AnimationParts");
		}
		if (NewAnimatorController != null) {
			GetComponent<Animator> ().runtimeAnimatorController = NewAnimatorController;
		}
	}

	public void PlayAudio(AudioClip clip) {
		if (clip != null) {
			// An AudioSource is added on first use when the object has none, set to not loop or
			// play on awake.
			if (audioSource == null) {
				audioSource = gameObject.AddComponent<AudioSource>();
				audioSource.loop = false;
				audioSource.playOnAwake = false;
			}
			Debug.Log ("Play audio: " + clip.name);
			audioSource.PlayOneShot (clip);

		}
	}

	public void PlayCry() {
		// The sprite name is cut at the first underscore and padded to three digits, e.g.
		// "25_front" gives "025" and loads "Audio/Cry/025Cry.wav".
		string spritename = sourceRenderer.sprite.name;
		if (spritename.Contains ("_")) {
			spritename = spritename.Substring (0, spritename.IndexOf ("_"));
		}
		string resref = (string.Empty + spritename).PadLeft (3, '0');

		var cry = GameResources.Load<AudioClip> ("Audio/Cry/" + resref + "Cry.wav");
		PlayAudio (cry);
	}

	// Update is called once per frame
	void Update () {
		
	}

	internal IEnumerator RunOn(Transform EntitySource) {
		// This local shadows the field, so RunOn leaves the field unchanged and cannot feed
		// PlayCry or the finish methods.
		SpriteRenderer sourceRenderer = EntitySource.Find ("Sprite").GetComponent<SpriteRenderer> ();

		Playing = true;
		transform.position = EntitySource.transform.position;
		transform.localScale = EntitySource.transform.localScale;
		SpriteRenderer.sprite = sourceRenderer.sprite;
		SpriteRenderer.enabled = true;
		Color oldColor = sourceRenderer.color;
		// The source is made fully transparent and disabled while the copy plays; its original
		// colour is restored after Duration.
		sourceRenderer.color = new Color (0, 0, 0, 0);
		sourceRenderer.enabled = false;
		GetComponent<Animator> ().SetTrigger ("Start");
		SendMessage ("OnAnimationIntValue", 0, SendMessageOptions.DontRequireReceiver);
		yield return new WaitForSeconds (Duration);
		sourceRenderer.color = oldColor;
		sourceRenderer.enabled = true;
		Playing = false;
	}

	private IEnumerator CoroutineFollowAnim(SpriteRenderer Renderer, int SpriteIndex, bool isShiny, bool isFemale) {
		// The sprite index is padded to three digits with "s" for shiny, e.g. 7 shiny gives
		// "007s".
		string resref = (string.Empty + SpriteIndex).PadLeft (3, '0');
		if (isShiny) {
			resref += "s";
		}

		string[] components = null;
		Sprite[] sprites = null;
		// Female frames come from the "f" folder only when its animlist exists; otherwise the
		// default folder is used.
		if (isFemale) {
			var asset = GameResources.Load<TextAsset> ("Sprites/Animated/f/" + resref + ".animlist.txt");
			if (asset != null) {
				// The animlist holds tab-separated indices into the sliced sheet, e.g.
				// "0\t1\t1\t2" plays slice 1 twice.
				components = asset.text.Trim ().Split ('\t');
				sprites = GameResources.LoadAll<Sprite> ("Sprites/Animated/f/" + resref + ".png");
			}
		}

		if (components == null) {
			components = GameResources.Load<TextAsset> ("Sprites/Animated/" + resref + ".animlist.txt").text.Trim ().Split ('\t');
			sprites = GameResources.LoadAll<Sprite> ("Sprites/Animated/" + resref + ".png");
		}

		List<Sprite> frames = new List <Sprite> ();
		for (int i = 0; i < components.Length; i++) {
			frames.Add (sprites [int.Parse (components [i])]);
		}

		float elasped = 0.0f;

		SpriteRenderer.sprite = frames [0];

		while (Time.time < startTimer + this.Duration) {
			elasped += Time.deltaTime;
			// One frame per tick at most, each after 1/16 s; the leftover time is dropped on
			// reset.
			if (elasped >= 1.0f / 16) {
				elasped = 0.0f;
				currentFrame = ((currentFrame + 1) % frames.Count);
				SpriteRenderer.sprite = frames[currentFrame];
			}
			yield return new WaitForEndOfFrame ();
		}

		yield break;
	}

	private void SetOrderLayer() {
		var components = GetComponentsInChildren<SpriteRenderer> (true);
		foreach (SpriteRenderer spr in components) {
			// Each child's order is raised above the source, e.g. source 5 and child 2 gives 8;
			// repeated calls add again.
			spr.sortingOrder += sourceRenderer.sortingOrder + 1;
		}

		foreach (ParticleSystem par in GetComponentsInChildren<ParticleSystem> (true)) {
			var renderer = par.GetComponent<ParticleSystemRenderer> ();
			renderer.sortingOrder += sourceRenderer.sortingOrder + 1;
		}
	}

	internal void PlayAsyncOn(Transform EntitySource, int IntValue, RemoteBattleEntity[] States, bool CanUpdateState) {
		Playing = true;

		startTimer = Time.time; 
		sourceRenderer = EntitySource.Find ("Sprite").GetComponent<SpriteRenderer> ();

		SetOrderLayer ();

		transform.position = EntitySource.transform.position;
		transform.rotation = EntitySource.transform.rotation;

		bool found = false;
		// Snapshot states are matched to the fighter by OwnerID, and each match starts a frame
		// coroutine from that state's sprite data.
		if (States != null && CanUpdateState) {
			foreach (var state in States) {
				BattleEntity entity = EntitySource.GetComponent<BattleEntity> ();
				if (entity == null) {
					continue;
				}
				if (state.OwnerID == entity.OwnerID) { // this auto-update the animation if it's needed
					gameObject.SetActive (true);
					followAnim = StartCoroutine (CoroutineFollowAnim (SpriteRenderer, state.SpriteIndex, state.IsShiny, state.Sex == 2));
					found = true;
				}
			}
		} 

		// Without a matching state, the fighter's current sprite index and variant are used
		// instead.
		if (!found) {
			BattleEntity entity = EntitySource.GetComponent<BattleEntity> ();
			SpriteRenderer.sprite = sourceRenderer.sprite;
			gameObject.SetActive (true);
			followAnim = StartCoroutine (CoroutineFollowAnim (SpriteRenderer, entity.SpriteIndex, entity.IsShiny, entity.IsFemale));
		}

		// The source Animator and renderer are turned off so only this copy is visible until a
		// finish method re-enables them.
		EntitySource.Find ("Sprite").GetComponent<Animator> ().enabled = false;
		sourceRenderer.enabled = false;
		GetComponent<Animator> ().SetTrigger ("Start");
		SendMessage ("OnAnimationIntValue", IntValue, SendMessageOptions.DontRequireReceiver);

	}

	internal IEnumerator TestRun(Transform EntitySource, int IntValue) {
		PlayAsyncOn (EntitySource, IntValue, null, false);
		yield return WaitAsyncForFinish ();
	}

	internal IEnumerator WaitForFinish() {
		if (Time.time < startTimer + Duration) {
			// Resumes 0.1 s before the end, e.g. start 10 and Duration 1 resume at 10.9.
			yield return new WaitUntil (() => Time.time >= startTimer + Duration - 0.1f);
		}
		Playing = false;
		StopCoroutine (followAnim);
		if (ResetAnimator) {
			Animator SpriteAnimator = sourceRenderer.transform.parent.Find ("Sprite").GetComponent<Animator> ();
			SpriteAnimator.SetInteger ("Elevation", ReachLayer);
			SpriteAnimator.enabled = true;
			sourceRenderer.enabled = true;
			// Advancing the re-enabled Animator by Duration brings it to the state it would have
			// reached had it kept running.
			SpriteAnimator.Update (this.Duration);
		}
	}

	internal IEnumerator WaitAsyncForFinish() {
		if (Time.time < startTimer + Duration) {
			yield return new WaitUntil (() => Time.time >= startTimer + Duration - 0.1f);
		}
		Playing = false;
		StopCoroutine (followAnim);
		if (ResetAnimator) {
			Animator SpriteAnimator = sourceRenderer.transform.parent.Find ("Sprite").GetComponent<Animator> ();
			SpriteAnimator.SetInteger ("Elevation", ReachLayer);
			SpriteAnimator.enabled = true;
			sourceRenderer.enabled = true;
			var anaSprite = sourceRenderer.GetComponent<AnimatedSpriteFromTxt> ();
			// The fighter's own animation resumes from the frame this effect last showed.
			anaSprite.SetWrappingFrame (currentFrame);
			SpriteAnimator.Update (this.Duration);
		}
	}

	internal IEnumerator WaitForNotPlaying() {
		yield return new WaitUntil (() => Playing == false);
	}

	public bool IsPlaying() {
		return Playing;
	}

}
