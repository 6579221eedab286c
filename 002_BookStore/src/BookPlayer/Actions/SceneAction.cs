using UnityEngine;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Generic action that is invoked when scene is changed.
	/// </summary>
	public class SceneAction : BaseAction
	{
		private int sceneId = -1;

		public SceneAction() { }

		public override void Initialize()
		{
			base.Initialize();
			sceneId = data.Get<int>("scene", -1);
		}

		public override void Start() { }

		public void OnSceneChange(Scene targetScene)
		{
			// A negative id (the default when "scene" is absent) matches every scene change.
			if(sceneId < 0 || targetScene.id == sceneId)
			{
				InvokeRelations("Start");
			}
		}
	}
}
