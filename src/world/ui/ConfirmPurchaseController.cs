/*
 * Shows a purchase confirmation popup for a component template over a blurred copy of the scene,
 * with its name, description, a rotating 3D model and a stats table. Create sets the popup's
 * fields before calling init, so Start can read them. The chosen button is reported through the
 * callback as Yes, No or Three, and the object then destroys itself. Stat lines are cached in two
 * static lists that OnDestroy clears, and the back handler installed in Start is swapped back in
 * close.
 */
using UnityEngine;
using UI;
using utils;
using world.ui.mechbay;
using System.Collections.Generic;
using Engine;
using settings;
using combat;

namespace world.ui
{
    public class ConfirmPurchaseController : MonoBehaviour
    {
	/// <summary>
	/// Shared cache for the stats table: when StatHeaders is already filled, createStats reuses
	/// both lists instead of computing them, so they must be set as a pair with matching order and
	/// length.
	/// </summary>
	public static List<string> StatHeaders;
	public static List<string> StatValues;

	private List<GameObject> m_displayObjects;
	private GameObject m_blurredBackground;
	private ObjectTemplate m_template;
	private PopupLayer.EType m_type;
	private PopupLayer.onResult m_callback;
	private object m_data;
	private ProcessManager.Callback m_onBackFurther;
	private ObjectLocalRotator m_rotator;

	public static void Create(ObjectTemplate template, PopupLayer.EType type, GameObject target, PopupLayer.onResult callback, object data)
	{	   
	  Create(template, type, target, callback, data, null);
	}

	public static void Create(ObjectTemplate template, PopupLayer.EType type, GameObject target, PopupLayer.onResult callback, object data, List<Camera> additionalCameraList)
	{	   
	    GameObject confirm = NGUIUtils.Create("UI/Game/WeaponConfirmationPopup", 1);
	    Vector3 pos = confirm.transform.localPosition;
	    pos.z = -400;
	    confirm.transform.localPosition = pos;
	    UnityUtils.SetLayer(confirm, NGUIUtils.LAYER_FOREGROUND);

	    ConfirmPurchaseController w = confirm.AddComponent<ConfirmPurchaseController>();
	    w.m_template = template;
	    w.m_type = type;
	    w.m_callback = callback;
	    w.m_data = data;
	    w.init(target);
	   
	    // Extra cameras are added after init because init creates the blurred background they
	    // attach to.
	    if(additionalCameraList != null)
		w.m_blurredBackground.GetComponent<BlurredBackBufferDeferred>().AddCamera(additionalCameraList);
	}

	private void init(GameObject target)
	{
	    Transform panel = UnityUtils.getTransform(gameObject, "Panel");

	    m_blurredBackground = BlurredBackBufferDeferred.Create(target, new Camera[]{Camera.main});
	    BlurredBackBufferDeferred bb = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
	    bb.UseShared = false;
	    bb.Parent = panel;
	    bb.Position = 0;
	    bb.Depth = 0;

	    // If in the mech bay, add the mechbay cameras
	    if(MechBayController.Instance != null)
	    {
		bb.AddCamera(MechBayController.Instance.additionalCameras());
		bb.AddCamera(NGUIUtils.UiCam);

		// The popup is kept out of the blur only when it has a Container child; the transform is
		// checked for presence but not otherwise used.
		Transform container = UnityUtils.getTransform(this.gameObject, "Container");

		if(container != null)
		    bb.ExcludeFromBlur(this.gameObject);
	    }
	}


	void Start()
	{
	    NGUIUtils.setColoredLabel(gameObject, "Label Header", m_template.Name);
	    NGUIUtils.setLabel(gameObject, "Label Subheader", m_template.Desc);
	    NGUIUtils.setLabel(gameObject, "Label Body", Localizer.lookup("notices", "mechbay_componentPurchaseQuery", null));
	    
	    NGUIUtils.setClick(gameObject, "Button Close", onNo);

	    NGUIUtils.enableItemCamera(true, true);

	    // Set buttons
	    Transform[] buttonContainers = new Transform[]
	    {
		UnityUtils.getTransform(gameObject, "Button BuyEquip"),
		UnityUtils.getTransform(gameObject, "Button Buy"),
		UnityUtils.getTransform(gameObject, "Button Cancel")
	    };
	    
	    NGUIUtils.setLabel(buttonContainers[0].gameObject, "Label", Localizer.lookup("ui", "loadout_buyAndEquip", null));
	    NGUIUtils.setLabel(buttonContainers[1].gameObject, "Label", Localizer.lookup("ui", "loadout_buy", null));
	    NGUIUtils.setLabel(buttonContainers[2].gameObject, "Label", Localizer.lookup("ui", "cancel", null));

	    NGUIUtils.setClick(buttonContainers[1].gameObject, onYes, true);
	    NGUIUtils.setClick(buttonContainers[2].gameObject, onNo, true);

	    // Buy and equip is wired only for Purchase popups; for every other type the button is
	    // disabled instead.
	    if(m_type == PopupLayer.EType.Purchase)
	    {
		NGUIUtils.setClick(buttonContainers[0].gameObject, onBuyAndEquip, true);
	    }
	    else
	    {
		UIButton button = buttonContainers[0].GetComponent<UIButton>();
		button.isEnabled = false;
	    }

	    m_rotator = new ObjectLocalRotator();
	    createDisplayObject();
	    createStats();


	    // setOnBack returns the previous handler, which close restores; without that the back key
	    // would keep calling into this popup after it is destroyed.
	    m_onBackFurther = ProcessManager.setOnBack(onBack);
	}

	/// <summary>
	/// Clearing the static stat lists here means the next popup recomputes them for its own
	/// template.
	/// </summary>
	private void OnDestroy()
	{
	    NGUIUtils.enableItemCamera(true, false);
	    BlurredBackBufferDeferred.Dispose(m_blurredBackground);
	    m_blurredBackground = null;

	    m_displayObjects.Clear();
	    m_displayObjects = null;
	    m_rotator = null;
	    StatHeaders = null;
	    StatValues = null;
	}

	private void Update()
	{
	    // Each frame the rotator turns the display models created in Start.
	    m_rotator.update(m_displayObjects);
	}

	private void close(PopupLayer.EResult result)
	{
	    // The callback runs before the 0.2 second delayed destroy, so the popup still exists while
	    // the caller reacts.
	    ProcessManager.setOnBack(m_onBackFurther);
	    m_onBackFurther = null;
	    m_callback(result, m_data);
	    UnityEngine.Object.Destroy(gameObject, 0.2f);
	}

	private void onBuyAndEquip()
	{
	    close(PopupLayer.EResult.Three);
	}

	private void onYes() { close(PopupLayer.EResult.Yes); }
	private void onNo() { close(PopupLayer.EResult.No); }
	private void onBack(object data)
	{

	    // While a tutorial is active, the back key falls through to the default handler rather
	    // than cancelling.
	    if(NGUIUtils.TUTORIAL_SINGULAR == null)
		onNo();
	    else
		ProcessManager.DefaultOnBack(null);
	}

	private void createStats()
	{
	    Transform table = UnityUtils.getTransform(gameObject, "Table");

	    if(StatHeaders == null)
	    {
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		// Look for a mech whose slot takes the part first, then for any mech the part is not
		// locked for. If neither is there, instID stays null and is still passed to getMech.
		string instID = player.MechData.getMatch(m_template as ComponentTemplate, 0);
		if(instID == null)
		    instID = player.MechData.getMatch(m_template as ComponentTemplate, (m_template as ComponentTemplate).RequiredSlotLevel);
		    
		Mech mech = player.MechData.getMech(instID);

		StatHeaders = new List<string>();
		StatValues = new List<string>();
		List<ComponentUtils.Stat> stats = ComponentUtils.getStats(m_template as ComponentTemplate, mech);

		foreach(ComponentUtils.Stat stat in stats)
		{
		    StatHeaders.Add(stat.Name);
		    StatValues.Add(stat.getValue());
		}
	    }

	    // Rows are filled in table order, one per stat, and spare rows are hidden: with 3 stats
	    // and 5 rows, rows 0 to 2 get labels and rows 3 and 4 are disabled; with 7 stats only the
	    // first 5 show.
	    int index = 0;
	    foreach(string stat in StatHeaders)
	    {
		Transform item = table.GetChild(index);
		NGUIUtils.setLabel(item.gameObject, "Label Subheader", stat);
		NGUIUtils.setLabel(item.gameObject, "Label Points", StatValues[index]);

		index ++;
		if(index >= table.childCount)
		    break;
	    }

	    for(; index < table.childCount; index ++)
	    {
		Transform item = table.GetChild(index);
		item.gameObject.SetActive(false);
	    }
	}

	private void createDisplayObject()
	{
	    ComponentTemplate ct = m_template as ComponentTemplate;
	    GameObject rarityEFX = ComponentList.addRarityFX(gameObject.transform, ct, 1.0f, NGUIUtils.LAYER_FOREGROUND);
	    rarityEFX.transform.localPosition = new Vector3(130f, 40f, 0f);
	    rarityEFX.transform.localScale = new Vector3(800.0f, 700.0f, 1.0f);

	    m_displayObjects = new List<GameObject>();
	    // Model placement depends on type: weapons sit at (80, 10) and others at (140, 50), all at
	    // z -100, and a weapon with nonzero Windup is raised to y 120 and shrunk to scale 3.0.
	    bool isWeapon = (ct.Type == "Weapon");
	    float scale = isWeapon ? 3.2f : 3.2f;
	    float x = isWeapon ? 80 : 140;
	    float y = isWeapon ? 10 : 50;
	    float z = -100;

	    if(isWeapon)
	    {
		WeaponTemplate wt = WeaponTemplate.Templates[m_template.Weapon];
		if(wt.Windup != 0)
		{
		    y = 120.0f;
		    scale = 3.0f;
		}
	    }

	    string displayTemplate = m_template.getModelTemplate();
	    Transform parent = gameObject.transform;
	    // The final size is the template's DisplayScale times the local factor, for example 1.5 ×
	    // 3.2 = 4.8.
	    GameObject display = UnityUtils.createDisplayObject(parent, displayTemplate, m_template.DisplayScale*scale);
	    UnityUtils.SetLayer(display, NGUIUtils.LAYER_FOREGROUND_OBJECT);
	    display.transform.localPosition = new Vector3(x, y, z);
	    display.transform.localRotation = Quaternion.Euler(15f, 135f, -15f);
	    ct.modifyModel(display);
	    m_displayObjects.Add(display);

	}

    }
}
