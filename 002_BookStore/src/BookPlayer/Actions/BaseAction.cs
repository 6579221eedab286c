using System;
using System.Collections;
using System.Reflection;
using BookPlayer.Actions.Common;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Base of the book actions. Actions are linked by relations: when an action reaches an exit
	/// point, the actions related to it are invoked at their in points. The scene creates each
	/// action from its data (see Project for the keys), calls Initialize once, ResetAction before
	/// every play, Update every frame while it plays, Pause/Unpause with the scene and StopPlaying
	/// when it stops.
	/// </summary>
	public class BaseAction
	{
		public int id;
		public Hashtable data;
		public Player player;
		public Project project;
		public Scene scene;
		public Relation[] relations;
		public int[] targetObjectIds;
		public Node targetNode;
		public Node[] targetNodes;
		public float time;
		public string tweenSceneTag;
		public bool isActive;

		/// <summary>
		/// Reads the common keys: id, relations, targets and time.
		/// </summary>
		public virtual void Initialize()
		{
			id = data.GetInt("id");
			project.references[id] = this;
			relations = Array.ConvertAll(data.Get("relations", new Hashtable[0]), r => new Relation { exitPoint = r.Get<string>("exit"), actionId = r.GetInt("action", -1), inPoint = r.Get<string>("in") });
			targetObjectIds = data.Get("targets", new int[0]);
			targetNodes = Array.ConvertAll(targetObjectIds, i => project.references[i] as Node);
			targetNode = targetNodes.Length > 0 ? targetNodes[0] : null;
			time = data.GetFloat("time");
			tweenSceneTag = "scene-" + scene.id;
		}

		/// <summary>
		/// Begins the action.
		/// </summary>
		public virtual void Start()
		{
			isActive = true;
		}

		/// <summary>
		/// Ends the action from outside: it stops playing and fires "Stop".
		/// </summary>
		public virtual void Stop()
		{
			StopPlaying();
			InvokeRelations("Stop");
		}

		/// <summary>
		/// Stops whatever the action runs, without firing anything.
		/// </summary>
		public virtual void StopPlaying()
		{
			isActive = false;
		}

		public virtual void ResetAction()
		{
			isActive = false;
		}

		/// <summary>
		/// The other entry point; it starts the action unless a subclass does more.
		/// </summary>
		public virtual void In()
		{
			Start();
		}

		public virtual void Update()
		{
		}

		public virtual void Pause()
		{
		}

		public virtual void Unpause()
		{
		}

		/// <summary>
		/// Ends the action and fires "Complete".
		/// </summary>
		public void Complete()
		{
			isActive = false;
			InvokeRelations("Complete");
		}

		/// <summary>
		/// Invokes every related action whose relation leaves from exitPoint, at its in point.
		/// </summary>
		public void InvokeRelations(string exitPoint)
		{
			foreach (var relation in relations)
			{
				if (relation.exitPoint != exitPoint)
					continue;

				var action = project.references[relation.actionId] as BaseAction;
				if (action != null)
					action.InvokeMethod(relation.inPoint);
			}
		}

		public bool HasRelation(string exitPoint)
		{
			return Array.Exists(relations, r => r.exitPoint == exitPoint);
		}

		/// <summary>
		/// Calls the public method without parameters named inPoint (any case); unknown names do
		/// nothing.
		/// </summary>
		public void InvokeMethod(string inPoint)
		{
			var method = inPoint == null ? null : GetType().GetMethod(inPoint, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase, null, Type.EmptyTypes, null);
			if (method != null && method.ReturnType == typeof(void))
				((Action)Delegate.CreateDelegate(typeof(Action), this, method))();
		}
	}
}
