using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// A loaded book: its scenes, its pages and every scene, node and action by id.
	///
	/// THE BOOK FORMAT. A book folder holds its asset files, out.data (the BOR of the root table
	/// below, see BOR.cs) and out.datalzf (the same bytes LZF-compressed; read first). Keys read
	/// elsewhere: converter_version, uuid, locale, locales, built_at (Player), files, groups
	/// (AssetsManager), and each component's and action's own keys (their classes). The keys read
	/// by Project, Scene, Node and the actions beyond those:
	///   root   id int (the project's asset scope, default 0; differs from every scene id),
	///          is_3d bool, is_ar bool, scenes [scene] in book order, purchase_popup int (scene id).
	///   scene  id int, name s, type s (a Scene.Type name; Scene2D), filter s (a Scene.Filter name;
	///          None), enabled bool (true), paid bool, transition s (None|Default; Default),
	///          popup table (popup scenes only, optional), zoom f (1), orientation s (Landscape|
	///          Portrait; Landscape), children [node], actions [action].
	///   node   id int, name s (its GameObject's name), position V3, rotation V3 (radians),
	///          scale V3 (1,1,1), visible bool (true), opacity f (1), children [node],
	///          components {kind: data}, kind = the class name without "Component" (Mesh, Button,
	///          UIText, Scroll, ScrollButton, TapZone, Video, Audio, Timeline, Anchor, Karaoke,
	///          Camera); data is the component's own table.
	///   action type s (the class name without "Action": Tap, Popup, ...), id int, targets [int]
	///          (node ids; scene ids for Scenario), time f, relations [{exit s, action int, in s}]:
	///          when the action reaches the exit point, action `action` gets the call `in` (a
	///          method name: Start, Stop, In...). Popup: scene int. ChangeLocale: locale s.
	///          Audio: loop bool, tag s (an audio channel). Dispatcher: auto_start bool (true).
	///          Drag: area int, drop int (TapZone node ids), offset V3 (end of the depth path).
	///          Influence: friction, max_velocity, min_velocity, sleep_velocity, min_for_stop f.
	/// Ids of scenes, nodes and actions are unique in the book; lists of integers are read as
	/// int[] and tables with integer keys have int keys (mesh "indices", timeline tables).
	/// The HUD scene is the first scene of type HUD, the main menu the first of type MainMenu.
	/// Pages are the enabled Scene2D and Scene3D scenes (and ReadPage ones in read-myself mode);
	/// RateBefore scenes count only while the book is not rated, RateAfter ones only after.
	/// Actions start from a scene's SceneActions, which fire "Start" when their scene starts
	/// playing (the HUD's also on every switch to another scene). Exit points: Start, Complete,
	/// Stop, Close (a popup's action when the popup closes), DragStart, Drop, Cancel, and those
	/// the actions name.
	/// </summary>
	public class Project : BaseBehaviour
	{
		public int id;
		public Scene[] scenes;
		public Scene[] pages;
		/// <summary>
		/// Scenes, nodes and actions by id; an unknown id gives null.
		/// </summary>
		public Hashtable references = new Hashtable();
		public Scene hudScene;
		public Scene mainMenuScene;
		public Scene purchasePopup;

		public bool Is3D { get; set; }
		public bool IsAugmentedReality { get; set; }

		protected override void Initialize()
		{
			id = data.GetInt("id");
			Is3D = data.Get<bool>("is_3d");
			IsAugmentedReality = data.Get<bool>("is_ar");
			scenes = Array.ConvertAll(data.Get("scenes", new Hashtable[0]), CreateChild<Scene>);
			// Actions come after every node exists, so their targets can be found in any scene.
			foreach (var s in scenes)
			{
				s.CreateActions();
			}
			hudScene = Array.Find(scenes, s => s.type == Scene.Type.HUD);
			mainMenuScene = Array.Find(scenes, s => s.type == Scene.Type.MainMenu);
			purchasePopup = references[data.GetInt("purchase_popup", -1)] as Scene;
			UpdatePages();
		}

		/// <summary>
		/// Rebuilds pages from the enabled scenes, the reading mode and the rating. The player's
		/// state keeps the ids of the enabled scenes as "pages" (Player.Load restores them) and the
		/// shown page's index in the new list.
		/// </summary>
		public void UpdatePages()
		{
			bool rated = player.playerStoreBinding.IsRated;
			pages = Array.FindAll(scenes, s => s.isEnabled
				&& (s.type == Scene.Type.Scene2D || s.type == Scene.Type.Scene3D || (s.type == Scene.Type.ReadPage && player.readMyself))
				&& (s.filter != Scene.Filter.RateBefore || !rated) && (s.filter != Scene.Filter.RateAfter || rated));
			player.state["pages"] = Array.ConvertAll(Array.FindAll(scenes, s => s.isEnabled), s => s.id);
			int index = Array.IndexOf(pages, player.GetCurrentScene());
			if (index >= 0)
				player.state["current-page-index"] = index;
		}
	}
}
