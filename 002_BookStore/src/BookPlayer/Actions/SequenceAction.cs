/*
 * Each Start invokes only the relation at the current index and then advances the index. With loop
 * set, the index wraps to zero; otherwise it stops at the relation count.
 */
namespace BookPlayer.Actions
{
	/// <summary>
	/// Launch other actions in sequence
	/// </summary>
	public class SequenceAction : BaseAction
	{
		private bool loop;
		private int index;

		public SequenceAction() { }

		public override void Initialize()
		{
			base.Initialize();
			loop = data.Get<bool>("loop", false);
		}

		public override void ResetAction()
		{
			base.ResetAction();
			index = 0;
		}

		public override void Start()
		{
			if(index >= 0 && index < relations.Length)
			{
				var relation = relations[index];
				if(relation != null)
				{
					var action = project.references[relation.actionId] as BaseAction;
					if(action != null)
						action.InvokeMethod(relation.inPoint);
				}
			}

			// Example with three relations and no loop: index goes 0, 1, 2, 3 and then stays at 3,
			// so later starts invoke nothing.
			if(loop || index < relations.Length)
			{
				index++;
				if(loop && index >= relations.Length)
				{
					index = 0;
				}
			}

			base.Start();
		}
	}
}
