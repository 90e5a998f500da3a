/*
 * Builds a vertical list by cloning one item prefab per entry into a ScrollRect's content,
 * stacking the clones upward from the bottom, sizing the content to fit and scrolling to the top.
 * Awake caches the content, so it must run before CreateItems.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListViewVertical : MonoBehaviour
{
    private ScrollRect _scrollRect;
    private RectTransform _container;
    private RectTransform[] _items;
    public RectTransform listItem;
    public int itemSpacing = 2;

    private void Awake()
    {
        _scrollRect = GetComponent<ScrollRect>();
        _container = _scrollRect.content;
    }

    public void CreateItems(int count)
    {
        if (_items != null)
            foreach (RectTransform item in _items)
                Object.Destroy(item.gameObject);

        _items = new RectTransform[count];

        float itemPos = itemSpacing;

        // Iterates from the last index so item 0 ends up highest; e.g. with 30-high items and
        // spacing 2, item 2 is centred at y=17 and item 1 at y=49.
        for (int i = count - 1; i >= 0; i--)
        {
            RectTransform clone = Instantiate(listItem);
            float itemSize = clone.sizeDelta.y + itemSpacing;
            clone.localPosition = new Vector3(0, itemPos + clone.sizeDelta.y / 2);
            clone.SetParent(_container, false);
            _items[i] = clone;
            itemPos += itemSize;
        }

        _container.sizeDelta = new Vector2(_container.sizeDelta.x, itemPos);
        _scrollRect.verticalNormalizedPosition = 1;
    }

    public RectTransform GetItem(int position)
    {
        return _items[position];
    }

    public int ItemCount => _items.Length;
}
