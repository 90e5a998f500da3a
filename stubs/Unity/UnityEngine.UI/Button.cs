// Stand-in for Unity's UnityEngine.UI.Selectable and Button: interactable, the button's image, onClick run on a click.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private Image m_Image;
        public bool interactable { get; set; } = true;

        // The button's own Image unless one was set, as the editor sets it when the component is added.
        public Image image
        {
            get { if (m_Image == null) m_Image = GetComponent<Image>(); return m_Image; }
            set => m_Image = value;
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) { }
        void IPointerUpHandler.OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (interactable && enabled && gameObject.activeInHierarchy) onClick.Invoke();
        }
    }
}
