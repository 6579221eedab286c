/*
 * Profile task built from a Hashtable with its id and description; this constructor leaves type,
 * count and prefs at their defaults, and the base IsCompleted always reports false.
 */
using System;
using System.Collections;

namespace BookStore.Structure
{
	public class Task
	{
		/// <summary>
		/// Task kinds covering profile edits, book likes and ratings, reading progress, and reading
		/// by book id, type, collection, category or tag.
		/// </summary>
		public enum Type
		{
			Default,
			EditProfile,
			LikeBook,
			RateBook,
			CompleteReadingBook,
			ReadingTime,
			ReadingDays,
			RepeatReading,
			ReadBookByID,
			ReadByType,
			ReadByCollection,
			ReadByCategory,
			ReadByTag
		}

		public string id;
		public string description;
    public global::BookStore.Structure.Task.Type type;
		public int count;
    public global::BookStore.Prefs.Data prefs;

		public Task(Hashtable data)
		{
			id = data.Get<string>("id");
			description = data.Get<string>("description");
		}

		public virtual bool IsCompleted
		{
			get
			{
				return false;
			}
		}
	}
}
