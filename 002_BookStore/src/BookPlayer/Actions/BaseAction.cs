using System;
using System.Collections;
using BookPlayer.Actions.Common;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Base of the book actions. Actions are linked by relations: when an action reaches an exit
	/// point, the actions related to it are invoked at their in points.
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

		public virtual void Initialize()
		{
			throw new NotImplementedException();
		}

		public virtual void Start()
		{
			throw new NotImplementedException();
		}

		public virtual void Stop()
		{
			throw new NotImplementedException();
		}

		public virtual void StopPlaying()
		{
			throw new NotImplementedException();
		}

		public virtual void ResetAction()
		{
			throw new NotImplementedException();
		}

		public virtual void In()
		{
			throw new NotImplementedException();
		}

		public virtual void Update()
		{
			throw new NotImplementedException();
		}

		public virtual void Pause()
		{
			throw new NotImplementedException();
		}

		public virtual void Unpause()
		{
			throw new NotImplementedException();
		}

		public void Complete()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Invokes every related action whose relation leaves from exitPoint, at its in point.
		/// </summary>
		public void InvokeRelations(string exitPoint)
		{
			if (relations == null)
				return;

			foreach (var relation in relations)
			{
				if (relation == null || relation.exitPoint != exitPoint)
					continue;

				var action = project.references[relation.actionId] as BaseAction;
				if (action != null)
					action.InvokeMethod(relation.inPoint);
			}
		}

		public bool HasRelation(string exitPoint)
		{
			return relations != null && Array.Exists(relations, r => r != null && r.exitPoint == exitPoint);
		}

		public void InvokeMethod(string inPoint)
		{
			throw new NotImplementedException();
		}
	}
}
