/*
 * Gamification profile that reads the Avatars, Levels, Tasks and Trophy lists from a Hashtable and
 * builds one object per entry. A null Hashtable or a missing list leaves the matching array null,
 * so each array needs a null check before use.
 */
using System.Collections;

namespace BookStore.Structure
{
	public class Profile
	{
		public global::BookStore.Structure.Level[] levels;
		public global::BookStore.Structure.Task[] tasks;
		public global::BookStore.Structure.Avatar[] avatars;
		public global::BookStore.Structure.Trophy[] trophies;
    
		public Profile(Hashtable data)
		{
			// Data.Parse passes null when the payload has no Profile entry, and this return then
			// leaves every array null.
			if (data == null)
			{
				return;
			}

			var avatarsList = data.Get<ArrayList>("Avatars", null);

			if (avatarsList != null)
			{
				avatars = new global::BookStore.Structure.Avatar[avatarsList.Count];
				for (int i = 0; i < avatars.Length; i++)
				{
					avatars[i] = new global::BookStore.Structure.Avatar(avatarsList[i] as Hashtable);
				}
			}

			var levelsList = data.Get<ArrayList>("Levels", null);
			if (levelsList != null)
			{
				levels = new global::BookStore.Structure.Level[levelsList.Count];

				for (int i = 0; i < levels.Length; i++)
				{
					levels[i] = new global::BookStore.Structure.Level(levelsList[i] as Hashtable);
				}
			}

			var tasksList = data.Get<ArrayList>("Tasks", null);
			if (tasksList != null)
			{
				tasks = new global::BookStore.Structure.Task[tasksList.Count];

				for (int i = 0; i < tasks.Length; i++)
				{
          tasks[i] = new global::BookStore.Structure.Task(tasksList[i] as Hashtable); 
				}
			}

			// The trophy list key is singular, unlike the other three list keys.
			var trophyList = data.Get<ArrayList>("Trophy", null);

			if (trophyList != null)
			{
				trophies = new global::BookStore.Structure.Trophy[trophyList.Count];

				for (int i = 0; i < trophies.Length; i++)
				{
					trophies[i] = new global::BookStore.Structure.Trophy(trophyList[i] as Hashtable);
				}
			}
		}
	}
}
