/*
 * Lays out pooled pack rows top-down inside a ScrollRect's content, starting paddingTop below its
 * top and stepping by each row's height plus itemSpacing. It then fills each row with its pack's
 * progress and a click that opens the level browser for that pack's sku. The content is never
 * shorter than this view, and each call scrolls back to the top.
 */
using System.Collections.Generic;
using GarleVia.Libraries.Flow3D;
using static GarleVia.Libraries.Flow3D.LevelPacks;
using PelnoNor.ScreenSystem;
using PelnoNor.Utils;
using UnityEngine;
using UnityEngine.UI;

public class PackListView : MonoBehaviour
{
    public int itemSpacing;
    public int paddingTop;
    public IndexedObjectPool itemsPool;

    private RectTransform _container;
    private RectTransform[] _itemTransforms;

    private void Awake()
    {
        _container = GetComponent<ScrollRect>().content;
    }

    public void DisplayPacks(IList<Entry> packs, PlayerProgressManager.ProgressInfo progress)
    {
        // Rewinds the pool so items are reused from the start rather than appending after a
        // previous call; with no packs, every item is hidden.
        itemsPool.SetIndex(0, true);
        if (packs.Count == 0)
            return;

        var parentTransform = (RectTransform)transform;

        float itemPos = paddingTop;
        float containerWidth = _container.rect.width;

        int count = packs.Count;
        _itemTransforms = new RectTransform[count];

        // Rows keep the prefab's horizontal anchored offset; only the vertical position is
        // computed.
        float prefabXPosition = ((RectTransform)itemsPool.prefab.transform).anchoredPosition.x;

        for (int i = 0; i < count; i++)
        {
            RectTransform clone = (RectTransform)itemsPool.nextPooledObject.transform;
            float itemSize = clone.sizeDelta.y + itemSpacing;
            clone.anchoredPosition = new Vector3(prefabXPosition, -itemPos);
            clone.gameObject.SetActive(true);
            _itemTransforms[i] = clone;
            itemPos += itemSize;
        }

        // Taking the larger of the view height and the stacked height keeps a short list filling
        // the viewport.
        _container.sizeDelta = new Vector2(containerWidth, Mathf.Max(parentTransform.rect.height, itemPos));
        GetComponent<ScrollRect>().verticalNormalizedPosition = 1;

        for (int i = 0; i < _itemTransforms.Length; i++)
        {
            PackListItem packListItem = _itemTransforms[i].GetComponent<PackListItem>();
            Entry pack = packs[i];
            packListItem.UpdateContent(progress.TotalStars, pack);
            // pack is a per-iteration local, so each lambda captures its own pack rather than the
            // last one.
            packListItem.SetClickAction(() => { ScreenManager.current.GoToScreen<ScreenLevelBrowser>(new ScreenLevelBrowser.Parameter(pack.Sku, -1)); });
        }
    }
}
