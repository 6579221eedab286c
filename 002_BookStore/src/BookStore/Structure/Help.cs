/*
 * FAQ entry built from a Hashtable: the question becomes the title and the answer becomes the
 * description.
 */
using System.Collections;

namespace BookStore.Structure
{
	public class Help
	{
		public string title;
		public string description;

		public Help(Hashtable data)
		{
			description = data.Get<string>("answer");
			title = data.Get<string>("question");
		}
	}
}
