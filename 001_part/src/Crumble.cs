/*
 * After a five-second wait from Start, the object shakes around the position it had in Awake, its
 * Rigidbody gets gravity turned on, and the object is destroyed five seconds later. Begin stops
 * every coroutine on this component and starts a new shake. Shake moves the object to random
 * points within _distance of _startPos, then snaps it back when the timer reaches _time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Crumble : MonoBehaviour
{
    [Header("Settings")]
    [RangeAttribute(0, 2)]
    public float _time = 0.2f;

    [RangeAttribute(0, 2)]
    public float _distance = 0.1f;

    [RangeAttribute(0, 0.1f)]
    public float _delayBetweenShakes = 0;


    [Header("Info")]
    Vector3 _startPos;
    float _timer;
    Vector3 _randomPos;

    Rigidbody rb;

    void Awake()
    {
        _startPos = transform.position;
    }

    private void Start()
    {
        // DelayStart first waits five seconds, so rb is assigned on the next line before
        // DelayStart uses it.
        StartCoroutine(DelayStart());
        rb = GetComponent<Rigidbody>();
    }


    void OnValidate()
    {
        if (_delayBetweenShakes > _time)
            _delayBetweenShakes = _time;
    }


    public void Begin()
    {
        StopAllCoroutines();
        StartCoroutine(Shake());
    }


    IEnumerator Shake()
    {
        _timer = 0;

        while (_timer < _time)
        {
            _timer += Time.deltaTime;

            _randomPos = _startPos + Random.insideUnitSphere * _distance;

            transform.position = _randomPos;

            if (_delayBetweenShakes > 0)
            {
                yield return new WaitForSeconds(_delayBetweenShakes);
            }
            else
            {
                yield return null;
            }
        }

        // Restoring _startPos removes the last random offset.
        transform.position = _startPos;

    }

    IEnumerator DelayStart()
    {
        yield return new WaitForSeconds(5f);
        Begin();

        rb.useGravity = true;
        DestroyObjectDelayed();
    }

    private void DestroyObjectDelayed()
    {
             Destroy(this.gameObject, 5);
    }
}
