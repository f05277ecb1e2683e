/*
 * A context menu whose sole option is info. The base controller handles its label, sprite and
 * click.
 */
using System.Collections.Generic;
using UnityEngine;
using Json = System.Collections.Generic.Dictionary<string, object>;
using utils;
using settings;

namespace world
{
	public class ScoutContextMenu : ContextMenuController
	{
		public ScoutContextMenu()
		{
		}

		protected override string[] getOptions()
		{
			return new string[]{ACTION_INFO};
		}
	}
}
