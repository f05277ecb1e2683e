/*
 * Fills the HUD panel describing the defending player and the loot being taken. init picks the
 * alliance view when CombatState has alliance info and the command-rank view otherwise, fills
 * names and rank there, and caches the loot label holder and the two progress bars. initForCombat
 * and setResources read those cached objects, so init must run first.
 */
using UnityEngine;

using combat;
using utils;

namespace combat
{
  public class TargetPlayerPanel
  {
    protected GameObject m_availableLoot;
    protected UIProgressBar[] m_lootProgressBars;

    public TargetPlayerPanel()
    {
    }

    public void init()
    {
      GameObject root = GameObject.Find("HUD");
      GameObject obj = UnityUtils.getTransform(root, "Panel").gameObject;
      GameObject commandRank = UnityUtils.getTransform(obj, "Sprite Command Rank").gameObject;
      GameObject viewAlliance = UnityUtils.getTransform(obj, "View Alliance").gameObject;

      GameObject enableObj = null;

      if (CombatState.TargetAllianceInfo != null)
      {
        commandRank.SetActive(false);
        viewAlliance.SetActive(true);
        enableObj = viewAlliance;

        NGUIUtils.setLabel(enableObj, "Label Alliance Name", CombatState.TargetAllianceInfo.Name);
        UI.AllianceBadge.CreateOnSprite(enableObj, CombatState.TargetAllianceInfo.Insignia, true);
      }
      else
      {
        commandRank.SetActive(true);
        viewAlliance.SetActive(false);
        enableObj = commandRank;
      }

      Transform t = UnityUtils.getTransform(enableObj.gameObject, "Label Rank");
      // Bot targets get no rank label.
      t.gameObject.SetActive(!CombatState.Bot);

      world.Player p = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
      if (CombatState.Mode == CombatState.EMode.Replay || CombatState.Mode == CombatState.EMode.Visit)
      {
        NGUIUtils.setLabel(enableObj, "Label Name", CombatState.TargetUserName);
        NGUIUtils.setLabel(enableObj, "Label Rank", CombatState.TargetRating.ToString());
      }
      else
      {
        Transform tfm = UnityUtils.getTransform(enableObj, "Label NameExpand");
        tfm.gameObject.SetActive(true);
        NGUIUtils.setLabel(enableObj, "Label NameExpand", CombatState.TargetUserName);
        NGUIUtils.setLabel(enableObj, "Label Name", string.Empty);

        // The label shows the rating gain on a win and loss on a defeat; e.g. a rating of 1000
        // moving to 1020 on a win and 985 on a loss gives "+20/-15".
        int win_amt = settings.Settings.calcAttackerRating(p.Rating, CombatState.TargetRating, true) - p.Rating;
        int loss_amt = p.Rating - settings.Settings.calcAttackerRating(p.Rating, CombatState.TargetRating, false);

        NGUIUtils.setLabel(enableObj, "Label Rank", "+" + win_amt + "/-" + loss_amt);
      }

      NGUIUtils.setLabel(enableObj, "Label Level", CombatState.TargetCommandRank.ToString());

      NGUIUtils.setLabel(obj, "Label Available", Localizer.lookup("ui", "combat_availableLoot"));
      NGUIUtils.setLabel(obj, "Label Damage", Localizer.lookup("ui", "combat_targetDamage"));

      m_lootProgressBars = new UIProgressBar[] {
			  UnityUtils.getTransform(obj, "Resource").GetComponentInChildren<UIProgressBar>(),
			  UnityUtils.getTransform(obj, "Credits").GetComponentInChildren<UIProgressBar>()
		  };

      m_availableLoot = UnityUtils.getTransform(obj, "AvailableLoot").gameObject;
    }

    public void dispose()
    {
      m_availableLoot = null;
    }

    /// <summary>
    /// Pull off any necessary combat info my your local game and set the UI
    /// </summary>
    public void initForCombat()
    {
      if (CombatState.instance != null)
      {
        // Refreshes resource indices 0, 1 and 2; only 0 and 1 have labels and progress bars here,
        // so index 2 changes nothing on screen.
        for (int i = 0; i < 3; i++)
        {
          setResources(i);
        }
      }
    }

    public virtual void setResources(int resource)
    {
      CombatResources res = CombatState.instance.CombatResources;
      int la = res.AttackerLootAvailable[resource];
      int baln = res.getCurrentBonusLoot(resource);
      // Total available is base loot plus the current bonus; the label shows looted/total and the
      // bar the ratio, e.g. 300 of 1200 gives 0.25, or 0 when the total is 0.
      int totalla = la + baln;

      int attackerLoot = res.LootedByAttacker[resource];
      string bg = utils.TextUtils.getResourceString(resource, attackerLoot) + "/" + utils.TextUtils.getResourceString(resource, totalla);
      float percent = (totalla != 0) ? (float)attackerLoot / (float)totalla : 0f;

      if (resource == 0)
      {
        NGUIUtils.setLabel(m_availableLoot, "Label_Resource", bg);
      }
      else if (resource == 1)
      {
        NGUIUtils.setLabel(m_availableLoot, "Label_Credits", bg);
      }

      if (m_lootProgressBars.Length > resource)
      {
        m_lootProgressBars[resource].value = percent;
      }
    }
  }
}
