using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// MenuItemTransitions.
/// this should be the only place to create menu transitions for buttons
/// </summary>
public class MenuItemTransitions
{
    public delegate void TransitionFinishedDelegate();

    private const float DEFAULT_TIME_BETWEEN_ITEMS = 0.05f;
    private const float DEFAULT_SLIDE_TIME = 0.3f;

    /// <summary>
    /// Defaults are 0.05 s between items and 0.3 s per slide.
    /// </summary>
    public static void SlideItems(MonoBehaviour monoBehaviour, List<RectTransform> items, float startY, float destX, TransitionFinishedDelegate transitionFinished)
    {
        SlideItems(monoBehaviour, items, startY, destX, DEFAULT_TIME_BETWEEN_ITEMS, DEFAULT_SLIDE_TIME, transitionFinished);
    }

    public static void SlideItems(MonoBehaviour monoBehaviour, List<RectTransform> items, float startY, float destX)
    {
        SlideItems(monoBehaviour, items, startY, destX, DEFAULT_TIME_BETWEEN_ITEMS, DEFAULT_SLIDE_TIME, null);
    }

    public static void SlideItems(MonoBehaviour monoBehaviour, List<SortableUnit> units, float startY, float destX)
    {
        List<RectTransform> cards = new List<RectTransform>(units.Count);

        foreach (SortableUnit unit in units)
        {
            RectTransform rt = unit.VisualObject.transform as RectTransform;
            cards.Add(rt);
        }

        SlideItems(monoBehaviour, cards, startY, destX, DEFAULT_TIME_BETWEEN_ITEMS, DEFAULT_SLIDE_TIME, null);
    }

    /// <summary>
    /// startY is negated before use; for example, 100 is compared as -100 against anchored y. The
    /// coroutines run on monoBehaviour, so disabling it stops the slide and the callback never
    /// fires.
    /// </summary>
    public static void SlideItems(MonoBehaviour monoBehaviour, List<RectTransform> items, float startY, float destX, float timeBetweenItems, float slideTime, TransitionFinishedDelegate transitionFinished)
    {
        // need to wait until the next frame to do this to make sure the sprites have loaded
        // this is because the menu item might be instantiated just a frame before this is called
        // the sprites don't all get loaded in until some delay after instantiation
        monoBehaviour.StartCoroutine(WaitFrameToStart(monoBehaviour, items, -startY, destX, timeBetweenItems, slideTime, transitionFinished));
    }

    /// <summary>
    /// Snaps every item to destX at once, keeping each y.
    /// </summary>
    public static void FinishSlide(List<RectTransform> items, float destX)
    {
        foreach (RectTransform rt in items)
        {
            rt.anchoredPosition = new Vector2(destX, rt.anchoredPosition.y);
        }
    }

    static IEnumerator WaitFrameToStart(MonoBehaviour monoBehaviour, List<RectTransform> items, float startY, float destX, float timeBetweenItems, float slideTime, TransitionFinishedDelegate transitionFinished)
    {
        Debug.Log("slideitems starty: "+startY);
        yield return null;

        // transition out the rest of the menu item stuff
        float slideInDelay = 0.0f;
        // With an empty list nothing slides and transitionFinished is never called.
        if (items.Count > 0)
        {
            // slide the top menu item before starting the bottom ones
            yield return monoBehaviour.StartCoroutine(SlideView(monoBehaviour, items, 0, slideInDelay, slideTime, startY, destX, timeBetweenItems, transitionFinished));
        }
    }

    /// <summary>
    /// Each item starts the next item's coroutine before animating itself. With a 0.05 s gap and
    /// 0.3 s slides, five items end about 4*0.05+0.3 = 0.5 s after the first starts.
    /// </summary>
    static IEnumerator SlideView(MonoBehaviour monoBehaviour, List<RectTransform> items, int index, float delay, float transitionTime, float startY, float endX, float timeBetweenItems, TransitionFinishedDelegate transitionFinished)
    {
        if (delay > 0.00001f)
        {
            yield return new WaitForSeconds(delay);
        }

        RectTransform rt = items[index];

        // slide the remaining items
        if (index < items.Count - 1)
        {
            delay = timeBetweenItems;

            // if the top of the item is lower on the screen than the point that covers it, speed things up
            if (rt.anchoredPosition.y - rt.sizeDelta.y > startY)
            {
                delay = 0.0f;
            }

            monoBehaviour.StartCoroutine(SlideView(monoBehaviour, items, index + 1, delay, transitionTime, startY, endX, timeBetweenItems, transitionFinished));
        }

        // slide it
        float startX = rt.anchoredPosition.x;
        float yPos = rt.anchoredPosition.y;
        float elapsedTime = 0.0f;
        float changeX = endX - startX;
        while (elapsedTime < transitionTime)
        {
            float val = (float)PennerDoubleAnimation.ExpoEaseInOut(elapsedTime, startX, changeX, transitionTime);
            rt.anchoredPosition = new Vector2(val, yPos);
            yield return null;
            elapsedTime += Time.deltaTime;
        }

        // The last eased frame stops short of the target, so the item is set exactly to endX.
        rt.anchoredPosition = new Vector2(endX, yPos);

        // The last item started last and every slide takes the same time, so its end marks the end
        // of the whole transition.
        if (index == items.Count - 1 && transitionFinished != null)
        {
            transitionFinished();
        }
    }
}
