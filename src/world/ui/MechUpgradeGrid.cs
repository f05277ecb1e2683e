/*
 * Builds one research-tree page for a mech: the upgrade step at the grid's command rank, then the
 * slot unlocks, slot level upgrades and certificates tied to that mech level. init(commandRank)
 * walks the mech's UpgradeMatrix chain to find that step and places its button at row 3, column 1.
 * The add methods then put child buttons in column 2, and certificates for slots one column
 * further right. Each button gets a handler added to m_handlers, and each link gets a connector
 * tinted by getColor. The column-2 rows are handed out by nextRow from the shared m_row, so the
 * order of the add calls decides where each button sits.
 */
using System;
using System.Collections.Generic;
using static world.UserSerialization;
using Game;
using UnityEngine;

namespace world.ui
{
    public class MechUpgradeGrid : TierGrid
    {
        /// <summary>
        /// These static focus fields are read by ComponentSlotUpgradeHandler.init to decide which
        /// button gets addZing.
        /// </summary>
        public static settings.BalanceSettings.Certificate FocusCertificate;
        public static settings.ComponentTemplate FocusComponentSlot;
        public static string FocusComponentSlotType;
        /// <summary>
        /// Set true by a handler's completion and cleared after its 0.5 s callback. init also
        /// resets it so a rebuilt grid never starts in the animating state.
        /// </summary>
        public static bool IS_ANIMATING_UPGRADE;
        /// <summary>
        /// Connectors are created lazily by addConnector and destroyed and nulled by
        /// disposeConnectors.
        /// </summary>
        private List<UnityEngine.GameObject> m_connectors;
        private Mech m_mech ;
        /// <summary>
        /// m_row is the current column-2 row, reset to 3 by each init. m_reverse is the direction
        /// nextRow chose when it last left row 3.
        /// </summary>
        private int m_row;
        private bool m_reverse;

        public MechUpgradeGrid(UnityEngine.Transform parent, int tier, Mech mech, TierPage page) : base(parent, tier, page)
        {
            m_mech = mech;
        }

        public override void init(Mech mech, int commandRank)
        {
            base.init(mech, commandRank);
            // The mech is stored before init(commandRank) runs, because that method reloads it by
            // Id.
            IS_ANIMATING_UPGRADE = false;
            setMech(mech);
            init(commandRank);
        }

        public override void setMech(Mech mech)
        {
            m_mech = mech;
        }

        public override void deinit()
        {
            // Connectors are removed before handlers and the base teardown.
            disposeConnectors();
            disposeHandlers();
            base.deinit();
        }

        public override void init(int commandRank)
        {
            base.init(commandRank);
            // Connectors from a previous build are dropped, so calling init again does not pile up
            // lines.
            disposeConnectors();

            Player player = Player.getPlayer(ELocation.Home);
            // The mech is reloaded from the player's home data by Id, so levels and ownership
            // reflect the latest state.
            m_mech = player.MechData.getMech(m_mech.Id);

            int col = 1;
            m_row = 3;
            // The first template after the chain root is mech level 2, and each further step adds
            // one.
            int mechLevel = 2;
            int ownedMechLevel = settings.UpgradeMatrix.getLevel(m_mech.Template.Id);
            UnityEngine.Transform trunk = utils.UnityUtils.getTransform(m_parent.gameObject, "connectorTrunk");
            UISprite trunksprite = trunk.GetComponent<UISprite>();

            string root = settings.UpgradeMatrix.getRoot(m_mech.Template.Id);
            // The loop ends when getNext returns its own argument. For a chain root→A→B, A is
            // checked at level 2 and B at level 3.
            string destination = settings.UpgradeMatrix.getNext(root);
            do
            {
                settings.MechTemplate template = settings.MechTemplate.getTemplate(destination);

                // Only the first step whose required command rank equals this grid's rank is
                // drawn, and break stops the walk there.
                if (template.RequiredCommandRank == m_commandRank)
                {
                    UnityEngine.Transform child = getButton(m_row, col);
                    child.gameObject.SetActive(true);

                    // The trunk uses the owned colour when the player's level is at least this
                    // step's level. For example, owned 3 at step 3 matches by equality, owned 4
                    // matches through the first test, and owned 2 gets the unavailable colour.
                    trunksprite.color = getColor(ownedMechLevel - 1 >= mechLevel, ownedMechLevel == mechLevel);

                    MechUpgradeHandler muh = new MechUpgradeHandler(child.gameObject, m_page);
                    muh.Mech = m_mech;
                    muh.MechLevel = mechLevel;
                    muh.Parent = m_parent.gameObject;
                    muh.Destination = template.Id;
                    muh.init();
                    m_handlers.Add(muh);
                    int parentRow = m_row;
                    // All three add calls link their buttons back to the mech button at
                    // parentRow/col. Their order sets row placement: unlocks first, then upgrades,
                    // then certificates.
                    addComponentSlotUnlocks(child.gameObject, 2, parentRow, col, mechLevel, ownedMechLevel);
                    addComponentSlotUpgrade(child.gameObject, 2, parentRow, col, mechLevel, ownedMechLevel);
                    addCertificatesForMechLevel(child.gameObject, 2, parentRow, col, mechLevel, ownedMechLevel);
                    break;
                }

                mechLevel++;
                root = destination;
                destination = settings.UpgradeMatrix.getNext(root);
            }
            while (destination != root);
        }

        /// <summary>
        /// Adds an unlock button (LevelIndex -1) for each loadout slot that opens at this mech
        /// level.
        /// </summary>
        private int addComponentSlotUnlocks(UnityEngine.GameObject parent, int col, int parentRow, int parentCol, int mechLevel, int ownedMechLevel)
        {
            Player player = Player.getPlayer(ELocation.Home);

            foreach (settings.BalanceSettings.LoadoutSlot slot in settings.BalanceSettings.LoadoutSlots)
            {
                if (slot.RequiredMechLevel == mechLevel)
                {
                    int type = Player.getComponentTypeIndex(slot.Name);
                    int level = player.MechData.getComponentSlotLevel(m_mech.Id, type);

                    nextRow(slot.Name);
                    UnityEngine.Transform child = getButton(m_row, col);
                    child.gameObject.SetActive(true);

                    // A stored slot level above zero means the slot is already unlocked.
                    bool available = level > 0;
                    bool mechAvailable = ownedMechLevel >= slot.RequiredMechLevel;
                    ComponentSlotUpgradeHandler handler = new ComponentSlotUpgradeHandler(child.gameObject, m_page, available, true, mechAvailable, true);
                    handler.Mech = m_mech;
                    handler.Parent = m_parent.gameObject;
                    handler.LevelIndex = -1;
                    handler.Slot = slot;
                    handler.init();
                    m_handlers.Add(handler);

                    addConnector(parent, m_row, col, parentRow, parentCol, getColor(available, mechAvailable));
                    // The slot's level-1 certificates go one column right on the same row, so the
                    // first one gets a straight Line connector.
                    addCertificatesForComponentSlot(child.gameObject, m_row, col + 1, m_row, col, slot.Name, 1);
                }
            }
            return 0;
        }

        /// <summary>
        /// Picks the next column-2 row, moving out from the centre row 3. The normal order is
        /// 3→2→4→1→5 and the reversed order is 3→4→2→5→1.
        /// </summary>
        private void nextRow(string type)
        {
            // The direction is chosen only when leaving row 3. "Ability" or "Core" start downward;
            // anything else, including null from certificates, starts upward.
            if (m_row == 3) {
                m_reverse = false;
                if (type == "Ability" || type == "Core")
                {
                    m_reverse = true;
                }
            }

            // A row with no case, such as 1 when reversed or 5 in normal order, leaves m_row
            // unchanged.
            if (m_reverse) 
            {
                switch (m_row) {
                    case 3: m_row = 4; break;
                    case 2: m_row = 5; break;
                    case 4: m_row = 2; break;
                    case 5: m_row = 1; break;
                }
            } 
            else 
            {
                switch (m_row) {
                    case 3: m_row = 2; break;
                    case 2: m_row = 4; break;
                    case 4: m_row = 1; break;
                    case 1: m_row = 5; break;
                }
            }
        }

        /// <summary>
        /// Lays out the certificates that apply to a slot type at a given level. They start at row,
        /// col and step away from the centre. row is a local copy, so m_row is not changed.
        /// </summary>
        private void addCertificatesForComponentSlot(UnityEngine.GameObject parent, int row, int col, int parentRow, int parentCol, string type, int level)
        {
            foreach(settings.BalanceSettings.Certificate cert in settings.BalanceSettings.Certificates)
            {
                if (cert.validFor(m_mech.Template, type, level))
                {
                    UnityEngine.Transform child = getButton(row, col);
                    child.gameObject.SetActive(true);

                    bool available = cert.available(m_mech, type, level);
                    bool owned = addCertificateHandler(cert, child, available);

                    addConnector(parent, row, col, parentRow, parentCol, getColor(owned, available));
                    // Rows above the centre stack upward and the rest stack downward. For example,
                    // starting at row 2 the next certificate goes to row 1, and starting at row 4
                    // it goes to row 5.
                    if (row < 3) 
                    {
                        row--;
                    }
                    else {
                        row++;
                    }
                }
            }
        }

        private int addCertificatesForMechLevel(UnityEngine.GameObject parent, int col, int parentRow, int parentCol, int mechLevel, int ownedMechLevel)
        {
            foreach(settings.BalanceSettings.Certificate cert in settings.BalanceSettings.Certificates)
            {
                // Certificates tied to the mech level itself must match the required level and be
                // valid for this mech template.
                if (cert.RequiredMechLevel == mechLevel && cert.validFor(m_mech.Template))
                {
                    // Passing null means these rows never set the reversed direction from row 3.
                    nextRow(null);
                    UnityEngine.Transform child = getButton(m_row, col);
                    child.gameObject.SetActive(true);

                    // The certificate is available once the owned mech level has reached its
                    // required level.
                    bool available = ownedMechLevel >= cert.RequiredMechLevel;
                    bool owned = addCertificateHandler(cert, child, available);

                    addConnector(parent, m_row, col, parentRow, parentCol, getColor(owned, available));
                }
            }
            return 0;
        }

        private bool addCertificateHandler(settings.BalanceSettings.Certificate certificate, UnityEngine.Transform button, bool available)
        {
            Player player = Player.getPlayer(ELocation.Home);
            // Ownership is looked up by certificate type on this mech and decides the connector
            // colour returned to the caller.
            bool owned = player.MechData.hasCertificate(m_mech.Id, certificate.CertType);

            CertificateUnlockHandler cuh = new CertificateUnlockHandler(button.gameObject, m_page, owned, available);
            cuh.Mech = m_mech;
            cuh.Parent = m_parent.gameObject;
            cuh.Certificate = certificate;
            cuh.init();
            m_handlers.Add(cuh);

            return owned;
        }

        /// <summary>
        /// Adds one button per slot level whose required mech level equals this step. The index i
        /// is used as the handler's LevelIndex, and min = i + 2 is the level number for that index.
        /// </summary>
        private int addComponentSlotUpgrade(UnityEngine.GameObject parent, int col, int parentRow, int parentCol, int mechLevel, int ownedMechLevel)
        {
            Player player = Player.getPlayer(ELocation.Home);

            foreach (settings.BalanceSettings.LoadoutSlot slot in settings.BalanceSettings.LoadoutSlots)
            {
                int type = Player.getComponentTypeIndex(slot.Name);
                int level = player.MechData.getComponentSlotLevel(m_mech.Id, type);
                bool unlocked = level > 0;

                // min stays two ahead of i. For example, Levels[0] is level 2 and Levels[1] is
                // level 3.
                int minLevel = 2;
                int min = minLevel;
                int i = 0;
                foreach (settings.BalanceSettings.SlotLevel sublevel in slot.Levels)
                {
                    if (sublevel.RequiredMechLevel == mechLevel)
                    {
                        nextRow(slot.Name);
                        UnityEngine.Transform child = getButton(m_row, col);
                        child.gameObject.SetActive(true);

                        // For index 1 (level 3): a stored slot level of 3 or more counts as owned,
                        // and a level of 2 or more counts as slot-available. unlocked only tells
                        // whether the slot has been opened at all.
                        bool available = level >= min;
                        bool mechAvailable = ownedMechLevel >= mechLevel;
                        bool slotAvailable = level >= i + 1;
                        ComponentSlotUpgradeHandler handler = new ComponentSlotUpgradeHandler(child.gameObject, m_page, available, unlocked, mechAvailable, slotAvailable);
                        handler.Mech = m_mech;
                        handler.Parent = m_parent.gameObject;
                        handler.LevelIndex = i;
                        handler.Slot = slot;
                        handler.init();
                        m_handlers.Add(handler);
                        
                        addConnector(parent, m_row, col, parentRow, parentCol, getColor(available, mechAvailable));
                        // Certificates for this slot level go in column 3, starting on the
                        // button's own row.
                        addCertificatesForComponentSlot(child.gameObject, m_row, 3, m_row, col, slot.Name, min);
                    }
                    // min and i are advanced for every level, including skipped ones, so indices
                    // keep matching Slot.Levels.
                    min++;
                    i++;
                }
            }

            return 0;
        }

        /// <summary>
        /// Either flag being true gives the owned colour; only when both are false is the
        /// unavailable colour used.
        /// </summary>
        private UnityEngine.Color getColor(bool owned, bool available)
        {
            if (owned || available)
            {
                return settings.ClientSettings.ResearchOwnedColor;
            }
            return settings.ClientSettings.ResearchUnavailableColor;
        }

        private void addConnector(UnityEngine.GameObject parent, int row, int col, int parentRow, int parentCol, Color color)
        {
            string template = null;
            // A child on the same row in the very next column gets a straight line.
            if (row == parentRow && col == parentCol + 1)
            {
                template = "UI/Game/connectors/Line";                
            }
            else
            {
               // Otherwise the vertical offset picks the prefab. For example, parent row 3 and
               // child row 5 gives Down2, and child row 1 gives Up2.
               int diff = row - parentRow;
               switch (diff)
               {
                   case 1: template = "UI/Game/connectors/Down1"; break;
                   case 2: template = "UI/Game/connectors/Down2"; break;
                   case -1: template = "UI/Game/connectors/Up1"; break;
                   case -2: template = "UI/Game/connectors/Up2"; break;
                   // An offset of 0 in a non-adjacent column, or of 3 or more rows, draws no
                   // connector.
                   default: return;
               }
            }
            if (m_connectors == null)
            {
                m_connectors = new List<UnityEngine.GameObject>();
            }
            
            UnityEngine.Object resource = utils.TemplateCache.getTemplate(template);
            UnityEngine.GameObject go = UnityEngine.Object.Instantiate(resource) as UnityEngine.GameObject;
            // The connector is parented to the child-side object and placed at its local origin,
            // so the prefab's own shape spans the gap.
            go.transform.parent = parent.transform;
            go.transform.localScale = UnityEngine.Vector3.one;
            go.transform.position = UnityEngine.Vector3.zero;
            go.transform.localPosition = UnityEngine.Vector3.zero;
            m_connectors.Add(go);

            // Passing true includes inactive sprites, so sprites that are hidden now are tinted as
            // well.
            UISprite[] sprites = go.GetComponentsInChildren<UISprite>(true);
            foreach (UISprite sprite in sprites)
            {
               sprite.color = color;
            }
        }

        /// <summary>
        /// Destroy each instance first, then clear and null the list, so the next addConnector
        /// starts a fresh list.
        /// </summary>
        private void disposeConnectors()
        {
            if (m_connectors != null)
            {
                foreach (UnityEngine.GameObject connector in m_connectors)
                {
                    UnityEngine.Object.Destroy(connector);
                }
                m_connectors.Clear();
                m_connectors = null;
            }
        }
    }
}
