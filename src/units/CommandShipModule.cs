using UnityEngine;
using settings;
using utils;

namespace units
{
	/// <summary>
	/// Puts the command ship on a command ship structure: the ship model named by the template is
	/// made under the structure, and the structure's parts that the ship replaces (the template's
	/// Hide list) are hidden. As a component it does this for its own structure when it learns its
	/// template name.
	/// </summary>
	public class CommandShipModule : MonoBehaviour
	{
		private const string SHIP_NAME = "CommandShip";

		public static void addShipToObject(GameObject obj, ObjectTemplate template)
		{
			CommandShipObjectTemplate shipTemplate = template as CommandShipObjectTemplate;
			if (obj == null || shipTemplate == null || string.IsNullOrEmpty(shipTemplate.ShipTemplate))
			{
				return;
			}
			// A ship already added stays; a second call adds nothing.
			if (obj.transform.Find(SHIP_NAME) != null)
			{
				return;
			}
			GameObject source = TemplateCache.getTemplate(shipTemplate.ShipTemplate);
			if (source == null)
			{
				Logger.Crash("unable to find command ship resource " + shipTemplate.ShipTemplate);
				return;
			}
			GameObject ship = (GameObject)GameObject.Instantiate(source);
			ship.name = SHIP_NAME;
			ship.transform.parent = obj.transform;
			ship.transform.localPosition = Vector3.zero;
			ship.transform.localRotation = Quaternion.identity;
			ship.transform.localScale = Vector3.one;
			UnityUtils.SetLayer(ship, obj.layer);
			if (shipTemplate.Hide != null)
			{
				foreach (string part in shipTemplate.Hide)
				{
					Transform t = UnityUtils.getTransform(obj, part);
					if (t != null)
					{
						t.gameObject.SetActive(false);
					}
				}
			}
		}

		void SetTemplateName(string templateName)
		{
			if (ObjectTemplate.Templates.ContainsKey(templateName))
			{
				addShipToObject(gameObject, ObjectTemplate.Templates[templateName]);
			}
		}
	}
}
