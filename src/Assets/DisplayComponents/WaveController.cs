/*
 * Animates a row of wave sprites parented to this object. Start clones the wave template into an
 * evenly spaced row and records the wrap-around bounds. Update breathes the parent's width and
 * tilt, bobs each wave's height and colour with a per-index phase offset, scrolls the waves
 * sideways and wraps them from one end of the row to the other. Near each wave's crest it may
 * spawn a splash from waveSplash, with at most maxSpawns live splashes tracked in _spawns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class WaveController : MonoBehaviour
{
    private float _startTime = 0f;
    public SpriteRenderer wave;
    public int waveCount = 10;
    public float wavePixelWidth = 100f;
    public Color startColor = Color.white;
    public Color endColor = Color.cyan;
    public float speed = 1f;
    public float amplitudeX = 1f;
    public float amplitudeY = 1f;
    public float amplitudeOffsetX = 0f;
    public float amplitudeOffsetY = 0f;
    public float rotationScale = 5.0f;
    /// <summary>
    /// Splash prefabs; each needs a SortingController, since Update sets the sorting order on every
    /// spawned copy through it.
    /// </summary>
    public SortingController[] waveSplash = new SortingController[0];
    public float spawnLikelihood = 0.5f;
    public int maxSpawns = 2;
    public int sortingOrder = 0;
    public float spawnScaleMinX = 1f;
    public float spawnScaleMaxX = 2f;
    public float spawnScaleMinY = 1f;
    public float spawnScaleMaxY = 1f;
    public bool spawnRandomFlipX = true;

    private SpriteRenderer[] waves = new SpriteRenderer[0];
    private Vector3[] _origWaveScale = new Vector3[0];
    /// <summary>
    /// One flag per wave, so a crest triggers at most one spawn attempt; the flag is cleared once
    /// that wave sinks low again.
    /// </summary>
    private bool[] _spawnedThisWave = new bool[0];
    private Vector3 _origScale = Vector3.one;
    private Vector3 _origRotation = Vector3.zero;
    private Vector3 _minTooFar = Vector3.zero;
    private Vector3 _maxTooFar = Vector3.zero;
    private Vector3 _minSwapTo = Vector3.zero;
    private Vector3 _maxSwapTo = Vector3.zero;

    private List<GameObject> _spawns = new List<GameObject>();

    void Start()
    {
        _origScale = transform.localScale;
        _origRotation = transform.eulerAngles;
        waves = new SpriteRenderer[waveCount];
        for (int i = 0; i < waveCount; i++)
        {
            if (wave != null)
            {
                waves[i] = (Instantiate(wave.gameObject) as GameObject).GetComponent<SpriteRenderer>();
            }
            else
            {
                // Without a template, each slot gets an invisible placeholder, so the row still
                // has positions to scroll.
                waves[i] = new GameObject().AddComponent<SpriteRenderer>();
                waves[i].GetComponent<SpriteRenderer>().enabled = false;
            }
            waves[i].transform.parent = transform;
            // Spacing in local units is the pixel width over pixels per unit (100 when there is no
            // sprite), times the clone's x scale; 100 px at 100 ppu and scale 1 gives 1.
            float xWidth = wavePixelWidth / ((waves[i].sprite != null) ? waves[i].sprite.pixelsPerUnit : 100f) * waves[i].transform.localScale.x;
            // Centres the row: with 10 waves of width 1, index 0 sits at -5 and index 9 at 4.
            waves[i].transform.localPosition = new Vector3(-xWidth * Mathf.Floor(waveCount / 2f) + xWidth * i, 0, 0);
        }
        // The first and last slots mark when a wave has gone too far, and each swap target lies
        // one spacing beyond its end (-6 and 5 in the example); with fewer than two waves all four
        // stay at zero.
        if (waves.Length > 1)
        {
            _minTooFar = waves[0].transform.localPosition;
            _minSwapTo = waves[0].transform.localPosition + new Vector3(waves[0].transform.localPosition.x - waves[1].transform.localPosition.x, 0f, 0f);
            _maxTooFar = waves[waves.Length - 1].transform.localPosition;
            _maxSwapTo = waves[waves.Length - 1].transform.localPosition + new Vector3(waves[waves.Length - 1].transform.localPosition.x - waves[waves.Length - 2].transform.localPosition.x, 0f, 0f);
        }
        _origWaveScale = new Vector3[waves.Length];
        _spawnedThisWave = new bool[waves.Length];
        for (int i = 0; i < waves.Length; i++)
        {
            _origWaveScale[i] = waves[i].transform.localScale;
            _spawnedThisWave[i] = false;
            waves[i].sortingOrder = this.sortingOrder;
        }
        _startTime = Time.time;
    }

    void Update()
    {
        float mod = Mathf.Sin(Time.time - _startTime);
        float localMod = mod * 0.5f + 1;
        transform.localScale = new Vector3(_origScale.x * (localMod * amplitudeX + amplitudeOffsetX), _origScale.y, _origScale.z);
        transform.eulerAngles = new Vector3(_origRotation.x, _origRotation.y, _origRotation.z + (mod * rotationScale));
        bool swap = false;
        for (int i = 0; i < waves.Length; i++)
        {
            // Index i is shifted by iπ/waveCount in time; with the doubled frequency the whole row
            // spans one full sine cycle, so crests ripple along it.
            float localWaveMod = Mathf.Sin((Time.time - _startTime + i * ((1f / (float)waveCount) * Mathf.PI)) * 2f);
            // A crest means the sine is above 0.9; the flag blocks repeats until the sine drops
            // under 0.1.
            if (waveSplash.Length > 0 && !_spawnedThisWave[i] && localWaveMod > 0.9f)
            {
                _spawnedThisWave[i] = true;
                // Destroyed splashes compare equal to null, so pruning them first makes the
                // maxSpawns check count only live ones.
                CleanUpSpawnsList();
                if (_spawns.Count < maxSpawns && UnityEngine.Random.value < spawnLikelihood)
                {
                    Transform spawnSplash = (Instantiate(waveSplash[UnityEngine.Random.Range(0, waveSplash.Length)].gameObject) as GameObject).transform;
                    spawnSplash.parent = waves[i].transform;
                    float xWidth = wavePixelWidth / ((waves[i].sprite != null) ? waves[i].sprite.pixelsPerUnit : 100f) * waves[i].transform.localScale.x;
                    spawnSplash.localPosition = new Vector3(xWidth, 0f, 0f);
                    spawnSplash.localScale = new Vector3(spawnSplash.localScale.x * (float)UnityEngine.Random.Range(spawnScaleMinX, spawnScaleMaxX), spawnSplash.localScale.y * (float)UnityEngine.Random.Range(spawnScaleMinY, spawnScaleMaxY), spawnSplash.localScale.z);
                    if (spawnRandomFlipX && UnityEngine.Random.Range(0, 2) == 0)
                    {
                        spawnSplash.localScale = new Vector3(-Mathf.Abs(spawnSplash.localScale.x), spawnSplash.localScale.y, spawnSplash.localScale.z);
                    }
                    spawnSplash.GetComponent<SortingController>().sortingOrder = this.sortingOrder + 1;
                    // Setting sortChildren re-sorts at once, pushing the order (one above the
                    // waves) down to the splash's child renderers.
                    spawnSplash.GetComponent<SortingController>().sortChildren = true;
                    spawnSplash.gameObject.SetActive(true);
                    _spawns.Add(spawnSplash.gameObject);
                }
            }
            else if (_spawnedThisWave[i] && localWaveMod < 0.1f)
            {
                _spawnedThisWave[i] = false;
            }
            float localLocalMod = localWaveMod * 0.5f + 1;
            waves[i].transform.localScale = new Vector3(_origWaveScale[i].x, _origWaveScale[i].y * (localLocalMod * amplitudeY + amplitudeOffsetY), _origWaveScale[i].z);
            // Color.Lerp clamps its factor to 0..1, so with amplitudeY 1 and no offset the factor
            // runs 0.5..1.5 and a wave stays at least halfway to endColor, sitting at endColor for
            // the upper half.
            waves[i].color = Color.Lerp(startColor, endColor, localLocalMod * amplitudeY + amplitudeOffsetY);
            waves[i].transform.Translate(speed * Time.deltaTime, 0, 0);
            // Only the end the waves move toward is checked: a wave leaving past the first slot
            // reappears one spacing beyond the last, and the reverse happens when moving right.
            if (waves[i].transform.localPosition.x < _minTooFar.x && speed < 0)
            {
                waves[i].transform.localPosition = _maxSwapTo;
                swap = true;
            }
            else if (waves[i].transform.localPosition.x > _maxTooFar.x && speed > 0)
            {
                waves[i].transform.localPosition = _minSwapTo;
                swap = true;
            }
            if (swap)
            {
                IEnumerable<SpriteRenderer> toSort = waves.OrderBy(w => w.transform.localPosition.x);
            }
        }
    }

    private void CleanUpSpawnsList()
    {
        // Walks backwards so RemoveAt does not shift entries still to be visited.
        for (int i = _spawns.Count - 1; i >= 0; --i)
        {
            if (_spawns[i] == null)
            {
                _spawns.RemoveAt(i);
            }
        }
    }
}
