/*
 * Animates a single marker for MarkerController, which calls PlayShow on spawn and then at most
 * PlayPrepare plus one of success, fail or ignore. Each of these sets an Animator trigger through
 * a cached hash, and the outcomes replay the sand particle shortly afterwards.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class MoleController : MonoBehaviour
{
    [SerializeField] public ParticleSystem sandParticle;
    [SerializeField] public GameObject moleHole;
    [SerializeField] public GameObject moleArrowIn;

    /// <summary>
    /// Trigger hashes are computed once per instance instead of hashing the names on every call.
    /// </summary>
    int showHash = Animator.StringToHash("Show");
    int successHash = Animator.StringToHash("Success");
    int failHash = Animator.StringToHash("Fail");
    int ignoreHash = Animator.StringToHash("Ignore");
    int prepareHash = Animator.StringToHash("Prepare");

    public void PlayShow(bool isOnbeat)
    {
        if (!isOnbeat)
        {
            // Off-beat markers get their arrow lowered by 0.3.
            moleArrowIn.transform.localPosition = new Vector3(0, -0.3f, 0);
        }

        GetComponent<Animator>().SetTrigger(showHash);
        // Same BPM/120 scaling as the tulips, so animations stay in time with the tempo.
        GetComponent<Animator>().speed = GameManager.BPM / 120f;
        // A random yaw on the hole makes neighbouring markers look different.
        moleHole.transform.rotation = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up);
        sandParticle.Play();
    }

    public void PlaySuccess()
    {
        GetComponent<Animator>().SetTrigger(successHash);
        StartCoroutine(LatePlayParticle());
    }

    public void PlayPrepare()
    {
        GetComponent<Animator>().SetTrigger(prepareHash);
    }
    
    public void PlayFail()
    {
        GetComponent<Animator>().SetTrigger(failHash);
        StartCoroutine(LatePlayParticle());
    }

    public void PlayIgnore()
    {
        GetComponent<Animator>().SetTrigger(ignoreHash);
        StartCoroutine(LatePlayParticle());
    }

    IEnumerator LatePlayParticle()
    {
        // The sand burst follows the outcome trigger by 0.2 s.
        yield return new WaitForSeconds(0.2f);
        sandParticle.Play();
    }

}
