/*
 * Slides a top menu in and out by tweening its anchored position between 200 units up and zero,
 * tagging both tweens "menu".
 */
using UnityEngine;

namespace BookStore
{
    /// <summary>
    /// Верхнее меню, выезжающее и скрывающееся анимацией
    /// </summary>
    public class TopMenu : MonoBehaviour
    {
        private readonly Vector3 hidePosition = new Vector3(0,200);
        private readonly Vector3 showPosition = Vector3.zero;

        public void Show(System.Action onComplete = null)
        {
            if (!gameObject.activeSelf) gameObject.SetActive(true);

            // Moving it last among its siblings makes it draw above them before the slide, which
            // starts after 0.1 seconds.
            transform.SetAsLastSibling();

            transform.Move(duration: 0.3f, delay: 0.1f).Anchored.To(showPosition).OnComplete(onComplete).Tags("menu").Start();
        }

        public void Hide(System.Action onComplete = null)
        {
            // Hide deactivates the object only after the slide finishes, then calls onComplete.
            transform.Move(duration:0.3f,delay: 0).Anchored.To(hidePosition).OnComplete(() =>
            {
                gameObject.SetActive(false);
                if (onComplete != null) onComplete();
            }).Tags("menu").Start();
        }

    }
}
