/*
 * Each time the action starts, it picks one relation leaving through the "Random" exit point and
 * invokes the linked action's entry method. With the "unique" setting, it steps through a shuffled
 * order instead of drawing independently each time.
 */
using System;
using UnityEngine;
using BookPlayer.Actions.Common;

namespace BookPlayer.Actions
{
	public class RandomAction : BaseAction
	{
		private bool unique;
		/// <summary>
		/// Position of the next relation in the shuffled order; used only when unique is set.
		/// </summary>
		private int uniqueIndex;

		private Relation[] randomRelations;


		public RandomAction() : base()
		{	}

		public override void Initialize()
		{
			base.Initialize();

			if(relations != null)
			{
				randomRelations = Array.FindAll(relations, (r) => r.exitPoint == "Random");
				
				unique = data.Get("unique", false);
				
				if(unique)
				{
					Shuffle(-1);
					uniqueIndex = 0;
				}
			}
		}


		public override void Start ()
		{
			base.Start ();
			
			if(randomRelations == null || randomRelations.Length == 0)
				return;
			
			Relation relation = null;

			if(!unique)
			{
				int iRandom = UnityEngine.Random.Range (0, randomRelations.Length);
				relation = randomRelations [iRandom];
			}
			else
			{
				// Before taking the final slot, reshuffle the others. For example, with 3
				// relations at index 2, Shuffle(2) runs, index 2 is picked, and the index wraps to
				// 0.
				if(uniqueIndex == randomRelations.Length - 1)
					Shuffle(uniqueIndex);
				
				relation = randomRelations[uniqueIndex];
			
				uniqueIndex ++;
				
				if(uniqueIndex >= randomRelations.Length)
					uniqueIndex = 0;
			}
			
			if(relation != null)
			{
				BaseAction action = project.references [relation.actionId] as BaseAction;
				
				if (action != null)
					action.InvokeMethod (relation.inPoint);
			}
		}


		private void Shuffle(int ignoreIndex = -1)
		{
			if(randomRelations == null || randomRelations.Length == 0)
				return;

			var rng = new System.Random();
			int n = randomRelations.Length;
			
			while(n > 1)
			{
				// Next(n) is drawn before n is decremented, so iRandom can equal the new n.
				int iRandom = rng.Next(n--);
				
				// Swaps that touch ignoreIndex are skipped, so that slot keeps its element.
				if(n == ignoreIndex || iRandom == ignoreIndex)
					continue;
				
				var tmp = randomRelations[n];
				randomRelations[n] = randomRelations[iRandom];
				randomRelations[iRandom] = tmp;
			}
		}
	}
}
