/*
 * Waits a random delay after Start, then sets the Animator's "Shoot" flag once through a
 * coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuUnit : MonoBehaviour
{
    private Animator anim;

    private void Start()
    {
        anim = GetComponent<Animator>();

        StartCoroutine(StartShooting());
    }

    IEnumerator StartShooting()
    {
        // Integer overload: the delay is a whole 1 to 4 seconds, since the maximum is exclusive.
        yield return new WaitForSeconds(Random.Range(1, 5));

        anim.SetBool("Shoot", true);
    }
}
