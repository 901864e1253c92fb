/*
 * An Interactable that lights its candles one at a time. It waits candleDelay after each,
 * including the last, so four candles take 4 × 0.5 = 2 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RitualPlace : Interactable
{
    public List<GameObject> allObjects = new();

    [SerializeField] private List<Light> candles = new();
    [SerializeField] private float candleDelay = 0.5f;

    public IEnumerator FiresCandles()
    {
        foreach (var candle in candles)
        {
            candle.enabled = true;
            yield return new WaitForSeconds(candleDelay);
        }
    }
}
