using System.Collections.Generic;
using UnityEngine;

// 動物ごとの音。敵のパターンは DSP の時刻に合わせて予約する
public class AudioPlayer : MonoBehaviour
{
    public AudioClip kick;
    public AudioClip snare;
    public AudioClip hihat;
    public AudioClip appear;
    public AudioClip coin;
    public AudioClip wo;

    /// <summary>
    /// Shared by all one-shots. Each scheduled pattern note gets its own source so notes can
    /// overlap and be cancelled.
    /// </summary>
    AudioSource audioSource;
    List<AudioSource> reservedSources = new List<AudioSource>();
    float volume = 1f;

    void Awake()
    {
        audioSource = gameObject.AddComponent<AudioSource>();
    }

    public void PlayAudioKick()
    {
        Play(kick);
    }

    public void PlayAudioSnare()
    {
        Play(snare);
    }

    public void PlayAudioHihat()
    {
        Play(hihat);
    }

    public void PlayAppear()
    {
        Play(appear);
    }

    public void PlayAudioCoin()
    {
        Play(coin);
    }

    public void PlayAudioWo()
    {
        Play(wo);
    }

    void Play(AudioClip clip)
    {
        audioSource.volume = volume;
        audioSource.PlayOneShot(clip);
    }

    public void SetVolume(float vol)
    {
        volume = vol;
    }

    // ターンの最初の拍（カウントから半拍後）から、パターンの音を予約
    public void SetScheduledAudio(int[] score)
    {
        // Cancels any earlier pattern so two turns never sound over each other.
        DestroyAudioReserved();
        // The half-16th offset matches AudioManager's loop start, so step i lands i 16ths later.
        // Codes 0 and 5 play nothing.
        double firstBeatTime = AudioSettings.dspTime + GameManager.TimePer16Beat / 2f;
        for (int i = 0; i < score.Length; i++)
        {
            AudioClip clip = score[i] == 2 ? kick : score[i] == 8 ? snare : (score[i] == 4 || score[i] == 6) ? hihat : null;
            if (clip != null)
            {
                AudioSource source = gameObject.AddComponent<AudioSource>();
                source.clip = clip;
                source.volume = volume;
                source.PlayScheduled(firstBeatTime + i * GameManager.TimePer16Beat);
                reservedSources.Add(source);
            }
        }
    }

    public void DestroyAudioReserved()
    {
        for (int i = 0; i < reservedSources.Count; i++)
        {
            // Destroying the component also stops a note that is still waiting to play.
            Destroy(reservedSources[i]);
        }
        reservedSources.Clear();
    }
}
