/*
 * Turns pointer events on a UI object into UnityEvents and plays random hover or click sounds from
 * clip lists held by RebindControls.instance. Start attaches the sound handlers and the
 * binding-display refresh to those events. RebindControls.instance must therefore exist, with
 * non-empty clip lists, before any pointer event arrives.
 */
using UnboundLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RebindControls
{
    public class ButtonInteraction : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public UnityEvent mouseClick = new UnityEvent();

        public UnityEvent leftClick = new UnityEvent();

        public UnityEvent middleClick = new UnityEvent();

        public UnityEvent rightClick = new UnityEvent();

        public UnityEvent mouseEnter = new UnityEvent();

        public UnityEvent mouseExit = new UnityEvent();

        public Button button;

        public AudioSource source;

        /// <summary>
        /// Shared by the three sound handlers; Next(Count) returns an index from 0 to Count-1, for
        /// example 0 to 2 when there are three clips.
        /// </summary>
        private System.Random random = new System.Random();

        /// <summary>
        /// Overwritten in every Start, so it refers to whichever button started last.
        /// </summary>
        public static ButtonInteraction instance;

        private void Start()
        {
            ButtonInteraction.instance = this;
            this.button = base.gameObject.GetComponent<Button>();
            // Adds an AudioSource if the object has none, so the PlayOneShot calls below always
            // have a source.
            this.source = base.gameObject.GetOrAddComponent<AudioSource>(false);
            this.mouseEnter.AddListener(new UnityAction(this.OnEnter));
            this.mouseExit.AddListener(new UnityAction(this.OnExit));
            this.mouseClick.AddListener(new UnityAction(this.OnClick));
            // Registered after OnClick, so the click sound and deselection happen before the
            // bindings display refreshes.
            this.mouseClick.AddListener(new UnityAction(RebindControls.instance.UpdateDisplayedBindings));
        }

        public void Setup()
        {

        }

        public void OnEnter()
        {
            this.source.PlayOneShot(RebindControls.instance.hover[this.random.Next(RebindControls.instance.hover.Count)]);
        }

        public void OnExit()
        {
            this.source.PlayOneShot(RebindControls.instance.hover[this.random.Next(RebindControls.instance.hover.Count)]);
        }

        public void OnClick()
        {
            this.source.PlayOneShot(RebindControls.instance.click[this.random.Next(RebindControls.instance.click.Count)]);

            // Clears the UI selection so the clicked button does not stay selected.
            EventSystem.current.SetSelectedGameObject(null);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            this.mouseEnter?.Invoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this.mouseExit?.Invoke();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                this.leftClick?.Invoke();
            }
            else if (eventData.button == PointerEventData.InputButton.Middle)
            {
                this.middleClick?.Invoke();
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                this.rightClick?.Invoke();
            }

            // Raised for every mouse button after the button-specific event, so the listeners
            // added in Start run on left, middle and right clicks alike.
            this.mouseClick?.Invoke();
        }
    }
}
