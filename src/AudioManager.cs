/*
 * Plays short game sound effects from a pool of AudioSource components on the same GameObject.
 * Awake publishes the instance through a static field and collects the sources. Start then maps
 * each Sound value to its assigned clip. PlaySound looks up the clip and hands it to the first
 * idle source at the app volume, while StopAllSounds halts every source.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioManager : BehaviourBase
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null before this component wakes and after
	/// it is destroyed.
	/// </summary>
	public static AudioManager Instance;
	
	public AudioSource [] AudioSources;
	
	public AudioClip HandDealtClip;
	public AudioClip BoneToBoardClip;
	public AudioClip BoneToEmptyBoardClip;
	public AudioClip BoneToHandClip;
	public AudioClip BoneUpClip;
	public AudioClip WonRoundClip;
	public AudioClip OpponentWonRoundClip;
	public AudioClip PassClip;
	public AudioClip LockedClip;
	public AudioClip Score5Clip;
	public AudioClip Score10Clip;
	public AudioClip Score15Clip;
	public AudioClip Score20Clip;
	public AudioClip Score25Clip;
	public AudioClip Score30Clip;
	public AudioClip Score35Clip;
	public AudioClip ScoreOpponentClip;
	public AudioClip WashClip;
	public AudioClip WinClip;
	public AudioClip LoseClip;
	public AudioClip WonRoundScoreClip;
	
	/// <summary>
	/// Filled in Start, so PlaySound relies on Start having run; a clip field left unassigned is
	/// stored as null and later skipped.
	/// </summary>
	public Dictionary<Sound, AudioClip> clips;
	
	public enum Sound
	{
		HandDealt,
		BoneToBoard,
		BoneToEmptyBoard,
		BoneToHand,
		BoneUp,
		WonRound,
		OpponentWonRound,
		Pass,
		Locked,
		Score5,
		Score10,
		Score15,
		Score20,
		Score25,
		Score30,
		Score35,
		ScoreOpponent,
		Wash,
		Win,
		Lose,
		WonRoundScore,
		/// <summary>
		/// Has no clip entry, and as the last value its index equals the entry count (21), so the
		/// bounds check in PlaySound returns early for it.
		/// </summary>
		None
	}

	public void Awake()
	{
		Instance = this;
		
		AudioSources = gameObject.GetComponents<AudioSource>();
	}
	
	public void OnDestroy()
	{
		Instance = null;
	}
	
	public void Start()
	{
		clips = new Dictionary<Sound, AudioClip>();
		
		clips.Add(Sound.HandDealt, HandDealtClip);
		clips.Add(Sound.BoneToBoard, BoneToBoardClip);
		clips.Add(Sound.BoneToEmptyBoard, BoneToEmptyBoardClip);
		clips.Add(Sound.BoneToHand, BoneToHandClip);
		clips.Add(Sound.BoneUp, BoneUpClip);
		clips.Add(Sound.WonRound, WonRoundClip);
		clips.Add(Sound.OpponentWonRound, OpponentWonRoundClip);
		clips.Add(Sound.Pass, PassClip);
		clips.Add(Sound.Locked, LockedClip);
		clips.Add(Sound.Score5, Score5Clip);
		clips.Add(Sound.Score10, Score10Clip);
		clips.Add(Sound.Score15, Score15Clip);
		clips.Add(Sound.Score20, Score20Clip);
		clips.Add(Sound.Score25, Score25Clip);
		clips.Add(Sound.Score30, Score30Clip);
		clips.Add(Sound.Score35, Score35Clip);
		clips.Add(Sound.ScoreOpponent, ScoreOpponentClip);
		clips.Add(Sound.Wash, WashClip);
		clips.Add(Sound.Win, WinClip);
		clips.Add(Sound.Lose, LoseClip);
		clips.Add(Sound.WonRoundScore, WonRoundScoreClip);
	}
	
	public void PlaySound(Sound sound)
	{
		if ((int)sound >= clips.Count) {
			return;
		}
		
		AudioClip clip = clips[sound];
		if (clip == null) {
			return;
		}
		
		// Takes the first source that is not already playing; if every source is busy, the sound
		// is dropped rather than cutting another one off.
		foreach (AudioSource source in AudioSources) {
			if (source.isPlaying) {
				continue;
			}
			
			source.PlayOneShot(clip, AppController.Instance.Volume);
			break;
		}
	}
	
	public void StopAllSounds()
	{
		foreach (AudioSource source in AudioSources) {
			source.Stop();
		}
	}
}
