/*
 * Switches which scenes are active: the listed target scenes are enabled, the other scenes are
 * disabled, and project.UpdatePages runs before the base start.
 */
using UnityEngine;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Activate / Deactivate scenario
	/// </summary>
	public class ScenarioAction : BaseAction
	{

		public ScenarioAction() { }

		public override void Start()
		{
			if(targetObjectIds != null && targetObjectIds.Length > 0)
			{
				foreach(var s in project.scenes)
				{
					// Rate-before and rate-after scenes keep their current state.
					if(s.filter == Scene.Filter.RateBefore || s.filter == Scene.Filter.RateAfter) continue;
					s.isEnabled = false;
				}
				
				foreach(var id in targetObjectIds)
				{
					var scene = project.references[id] as Scene;
					if(scene != null)
					{
						scene.isEnabled = true;
					}
				}
			
				project.UpdatePages();
			}

			base.Start();
		}
	}
}
