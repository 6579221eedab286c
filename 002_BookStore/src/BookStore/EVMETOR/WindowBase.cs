/*
 * Base for popup windows. Show activates the window, brings it to the front and fades in its
 * backdrop while the content animates in by ShowType, and Hide runs the reverse. Input through the
 * current EventSystem is off while Show or Hide animates and is turned back on when it ends. All
 * content tweens carry the "popup" tag, so each Show or Hide first stops what the other left
 * running. The static windowIsActive flag is shared by every window: any Show sets it and any
 * completed Hide clears it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
namespace BookStore.EVMETOR
{
	public class WindowBase : MonoBehaviour
	{
		public enum ShowType
		{
			ScaleAndFade,
			MoveBottom,
			Fade
		}
		public float animationTime = 0.5f;	
		public CanvasGroup fadeScreen;
		public CanvasGroup content;
		public Action onClose;
		
		public ShowType showType;
		
		
		/// <summary>
		/// Start and end point for MoveBottom, 2048 local units below the show position.
		/// </summary>
		private Vector3 hidePosition = new Vector3(0, -2048);
		private Vector3 showPosition = Vector3.zero;
		
		/// <summary>
		/// Start and end scale for ScaleAndFade, so the content grows from and shrinks to nothing.
		/// </summary>
		private Vector3 scalefrom = Vector3.zero;
		
		private EventSystem eventSystem;
		public static bool windowIsActive = false;
		public virtual void Show()
		{
			Show(null);
		}
		
		
		public virtual void Show(Action onComplete)
		{
			windowIsActive = true;
			EnableEventSystem(false);
			if(!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}
			// As the last sibling, the window draws on top of the others under the same parent.
			transform.SetAsLastSibling();
			Tween.Stop(content,"popup");
			// The backdrop fades from its current alpha, so a Show that interrupts a Hide
			// continues from where that fade stopped.
			Tween.Value(0.3f,0).From(fadeScreen.alpha).To(1).OnUpdate((f)=> { fadeScreen.alpha=f;}).Target(content).Tags("popup").Start();
			
			if(showType == ShowType.MoveBottom)
			{
				content.transform.localPosition =hidePosition;
				
				Tween.Move(content, animationTime, 0.1f).To(showPosition).OnComplete(()=>
				{
					EnableEventSystem(true);
					if(onComplete!=null) onComplete();
				}).Tags("popup").Start();
			}
			else
			   if(showType == ShowType.Fade)
			   {
					content.alpha= 0f;
					content.transform.localPosition =showPosition;
					Tween.Value(animationTime,0.1f).From(content.alpha).To(1f).OnUpdate((f)=> { content.alpha=f;})
					.OnComplete(()=>
					{
						EnableEventSystem(true);
						if(onComplete!=null) onComplete();
					}).Target(content).Tags("popup").Start();
			   }
			else
			{
				
				
				content.alpha= 0f;
				content.transform.localScale = scalefrom;
				content.transform.localPosition = showPosition;
				Tween.Value(animationTime,0.1f).From(content.alpha).To(1f).OnUpdate((f)=> { content.alpha=f;}).Target(content).Tags("popup").Start();
						Tween.Scale(content, animationTime, 0.1f).From(scalefrom).To(Vector3.one)
						.OnComplete(()=>
						{
							EnableEventSystem(true);
							if(onComplete!=null) onComplete();
							
						}).Target(content).Ease(Tween.EaseType.OutBack).Tags("popup").Start();
			}
			
		}
		
		public virtual void Hide()
		{
			Hide(null);
		}
		
		/// <summary>
		/// Does nothing on an inactive window. Only the backdrop fade's completion matters: it
		/// calls onComplete and then HideEnd, while the content tween runs alongside over the same
		/// time.
		/// </summary>
		public virtual void Hide(Action onComplete)
		{
			if(!gameObject.activeSelf)
				return;
			EnableEventSystem(false);
			Tween.Stop(content,"popup");
			Tween.Value(animationTime,0.1f).From(fadeScreen.alpha).To(0).OnUpdate((f)=> { fadeScreen.alpha=f;}).OnComplete(()=>
			{
				if(onComplete!=null)
					onComplete();
				HideEnd();
			}).Target(content).Tags("popup").Start();
			
			if(showType == ShowType.MoveBottom)
			{
				Tween.Move(content, animationTime, 0f).To(hidePosition).Tags("popup").Start();
			}
			else
				if(showType == ShowType.Fade)
			   {
					Tween.Value(animationTime,0.1f).From(content.alpha).To(0f).OnUpdate((f)=> { content.alpha=f;})
					.OnComplete(()=>
					{
						
					}).Target(content).Tags("popup").Start();
			   }
			else
			{
				Tween.Value(animationTime,0.1f).From(content.alpha).To(0f).OnUpdate((f)=> { content.alpha=f;}).Target(content).Tags("popup").Start();
						Tween.Scale(content, animationTime, 0.1f).To(scalefrom)
						.OnComplete(()=>
						{
							
						}).Target(content).Tags("popup").Start();
			}
		}
		
		/// <summary>
		/// Caches EventSystem.current on first use, and with no EventSystem present the call does
		/// nothing.
		/// </summary>
		protected virtual void EnableEventSystem(bool isEnable)
		{
			if(eventSystem==null)
			{
				eventSystem = EventSystem.current;
			}
			if(eventSystem!=null)
				eventSystem.enabled = isEnable;
		}
		
		/// <summary>
		/// Clears the cache so the next Show looks up whichever EventSystem is current then.
		/// </summary>
		protected virtual void OnDisable()
		{
			if(eventSystem!=null)
				eventSystem = null;
		}
		
		/// <summary>
		/// onClose fires once and is then cleared, so a handler set for one opening does not run on
		/// the next.
		/// </summary>
		protected virtual void HideEnd()
		{
			if(onClose!=null)
			{
				onClose();
			}
			onClose = null;
			EnableEventSystem(true);
			gameObject.SetActive(false);
			windowIsActive = false;
		}
		
			
	}	
}
