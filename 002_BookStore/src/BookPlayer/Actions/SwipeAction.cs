/*
 * Turns a quick, long drag into a direction that fires the matching relations. Start makes this
 * the only active swipe action on the current page. Update records the press point and a smoothed
 * per-frame velocity, then checks distance, time and speed on release. Swipe fires the relation
 * named after the direction and stops the action.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Check quick swipe on mobile device or desktop 
	/// </summary>
	public class SwipeAction : BaseAction
	{
		public SwipeAction() { }

		public bool IsActive { get; protected set; }

		public enum Direction
		{
			Up,
			Down,
			Left,
			Right
		}

		private Vector3 initialPosition;
		private Vector3 position;
		private Vector3 speed;
		private float pressTime;
		private bool pressed;

		public override void Start()
		{
			// Turn off other swipe actions on this page
			var actions = player.GetCurrentPage().allSceneActions;
			for(var i = 0; i < actions.Count; i++)
			{
				var action = actions[i];
				if(action != this && action is SwipeAction)
				{
					action.StopPlaying();
				}
			}

			IsActive = true;
			pressed = false;
		}

		public override void StopPlaying()
		{
			IsActive = false;
		}

		public override void ResetAction()
		{
			IsActive = false;
			base.ResetAction();
		}

		public void StopSwipe()
		{
			pressed = false;
		}

		public override void Update()
		{
			if(scene.IsPaused || EventSystem.current == null) return;

			if(!IsActive || !EventSystem.current.enabled)
			{
				if(pressed)
				{
					pressed = false;
				}
				return;
			}

			// Skipp if swipe from the page and popup is active
			if(scene == player.GetCurrentPage() && player.GetCurrentPopup() != null)
			{
				if(pressed)
				{
					pressed = false;
				}
				return;
			}

			if(Input.GetMouseButtonDown(0))
			{
				initialPosition = position = Input.mousePosition;
				pressTime = Time.realtimeSinceStartup;
				pressed = true;
			}
			else if(Input.GetMouseButton(0))
			{
				// Running average: half of this frame's movement plus half of the previous speed.
				speed = Vector3.Lerp(Input.mousePosition - position, speed, 0.5f);
				position = Input.mousePosition;
			}
			else if(pressed && Input.GetMouseButtonUp(0))
			{
				// Swipe?
				if((Input.mousePosition - initialPosition).magnitude > Screen.width / 4 && Time.realtimeSinceStartup - pressTime < 0.25f)
				{
					// A swipe needs travel over a quarter of the screen width within 0.25 s and a
					// smoothed speed above 20 on either axis. For example, on a 1080-pixel-wide
					// screen the drag must exceed 270 pixels.
					if(Mathf.Abs(speed.x) > 20 || Mathf.Abs(speed.y) > 20)
					{
						pressed = false;

						Direction swipeDirection;
						// The dominant axis decides the direction; a tie goes to vertical.
						if(Mathf.Abs(speed.x) > Mathf.Abs(speed.y))
						{
							swipeDirection = speed.x < 0 ? Direction.Left : Direction.Right;
						}
						else
						{
							swipeDirection = speed.y < 0 ? Direction.Down : Direction.Up;
						}
						
						Swipe(swipeDirection);
					}
				}
			}
		}

		public void Swipe(Direction direction)
		{
			// Relation names are matched against the enum name. Without a match the swipe is
			// ignored and the action stays active.
			if(HasRelation(direction.ToString()) && !scene.IsPaused)
			{
				StopPlaying();
				InvokeRelations(direction.ToString());
			}
		}
	}
}
