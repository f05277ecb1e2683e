/*
 * Builds the rig-skins promotion popup. It fills the shared promo texts, then looks up the bundle
 * named by the promotion's bundleid parameter and places one display rig per mech and component
 * pair in the bundle, either at bundle-given positions or along an arc it computes. The ids of the
 * placed mechs are kept in a static array. The purchase button uses that array to open the
 * hangar's customize bay on a promoted mech the player owns, or else on the player's first mech.
 */
using settings;
using UnityEngine;
using Platform;
using utils;

namespace world.ui
{
    class RigSkinsPromoIntroHandler : PromoIntroHandler
    {
        /// <summary>
        /// Static, so it is shared by all instances. addRigsForBundle fills it, goCustomizeSkins
        /// reads or replaces it, and Destroy clears it.
        /// </summary>
        private static string [] promotedMechIds;
        public RigSkinsPromoIntroHandler() : base()
        {
        }
        public override string getPrefab(Promotion promotion)
        {
            // A prefab supplied by the promotion takes precedence over the default popup.
            string validPrefab = promotion.getPrefab();
            if (validPrefab != null)
            {
                return validPrefab;
            }

            return base.getPrefab(promotion);
        }

        public override void initPrefab(Platform.Promotion promotion, Transform promoTransform)
        {   
            base.initPrefab(promotion, promoTransform);

            // Registered after base.initPrefab, which set a click on this same button to
            // onPopupButton.
            NGUIUtils.setClick(promoTransform.gameObject, "Button Purchase", goCustomizeSkins);

            Transform discountIndicator = promoTransform.gameObject.getTransform("Discount");
            Transform bonusIndicatorTransform = promoTransform.gameObject.getTransform("Bonus");
            if(discountIndicator != null)
            {
                discountIndicator.gameObject.SetActive( false );
            }

            if(bonusIndicatorTransform != null)
            {
                string text = m_promotion.getLocalizedSplash("bonussplash");
                NGUIUtils.setLabel(bonusIndicatorTransform.gameObject, "Label Percent", text ?? string.Empty);
                // The badge is shown only when the splash text is non-empty.
                bonusIndicatorTransform.gameObject.SetActive(string.IsNullOrEmpty(text) == false);
            }
            NGUIUtils.setLabel(promoTransform.gameObject, "Label Header", m_promotion.getLocalizedMessage("headline") ?? string.Empty);
            NGUIUtils.setLabel(promoTransform.gameObject, "Label Subheader", m_promotion.getLocalizedMessage("subheader") ?? string.Empty);

            // The first bundle whose Id matches is used. If the parameter is missing or nothing
            // matches, no rigs are placed and the promotion's own texts remain.
            string templateId = promotion.getCustomParam("bundleid");
            if(templateId != null)
            {
                foreach(BundleTemplate template in BundleTemplate.Templates)
                {
                    if(template.Id == templateId)
                    {
                        addRigsForBundle(template, promoTransform);
                        break;
                    }
                }
            }
        }

        private void addRigsForBundle(BundleTemplate template, Transform promoTransform)
        {
            Transform mechContentBox = promoTransform.gameObject.getTransform("Content");

            // The bundle's title, header and button texts override the ones the promotion set
            // above.
            if(string.IsNullOrEmpty(template.Title) == false)
            {
                NGUIUtils.setLabel(promoTransform.gameObject, "Label Title", Localizer.lookup(template.Title));
            }

            if(string.IsNullOrEmpty(template.Header) == false)
            {
                NGUIUtils.setLabel(promoTransform.gameObject, "Label Header", Localizer.lookup(template.Header));
            }

            if(string.IsNullOrEmpty(template.Button) == false)
            {
                Transform purchaseBtn = promoTransform.gameObject.getTransform ("Button Purchase");
                NGUIUtils.setLabel(purchaseBtn.gameObject, "Label", Localizer.lookup(template.Button));
            }

            if(template.LargeCharacter)
            {
                Transform character = promoTransform.gameObject.getTransform ("Sprite Character");
                character.localPosition = new Vector3(-300, -500, 0);
                character.localScale = Vector3.one * 1.7f;
            }

            // Items holds pairs: a mech template id followed by a component id, and a trailing odd
            // item is ignored. For example, 5 items give 2 mechs.
            int mechCount = (int)(template.Items.Length / 2.0f);
            promotedMechIds = new string[mechCount];
            // Spreads the rigs evenly across 712 units centred on 0. With 3 mechs the step is
            // 712/4 = 178, so xPos is -178, 0 and 178.
            float xPosOffset = 712.0f / (mechCount + 1);            
            float xPos = -356.0f + xPosOffset;            
            string[] allianceInsigniaIds = new string [] {"Insignia Left", "Insignia Center", "Insignia Right"};
            float [] riprimandYPos = new float[] {-178, -212, -178}; 
            float [] riprimandYRot = new float[] {190, 180, 170};
            float [] riprimandScaleFactor = new float[] { -1, 1, 1};
            // Counts only the rigs actually placed and indexes RigPositions, RigRotations,
            // Weapons, Alliances and the three-entry arrays; promotedMechIds is indexed by pair
            // instead.
            int rigIndex = 0;
            // The condition makes sure both items of a pair exist.
            for (int rigAndComp = 0; rigAndComp + 1 < template.Items.Length; rigAndComp += 2)
            {
                MechTemplate mechT = MechTemplate.getTemplate(template.Items[rigAndComp]);
                if (mechT == null)
                {
                    // A skipped pair leaves its promotedMechIds slot null and does not advance
                    // xPos.
                    continue;
                }
                promotedMechIds[rigAndComp / 2] = mechT.Id;

                GameObject go;
                Vector3 template_pos;
                Quaternion tempalte_rot;

                ComponentTemplate componentTemplate = ComponentTemplate.ComponentTemplates [template.Items [rigAndComp + 1]];
                if (componentTemplate == null)
                {
                    continue;
                }
                // Cloned so that the per-bundle weapon swap below leaves the template's own
                // loadout untouched.
                string[] loadout = (string [])mechT.Loadout.Clone();               
               
                if (template.RigPositions != null)
                {
                    go = units.UnitFactory.createDisplayMech(mechT, mechContentBox.gameObject, template.RigScale);
                    template_pos = template.RigPositions[rigIndex];
                    tempalte_rot = Quaternion.Euler(template.RigRotations[rigIndex]);
                    UnityUtils.SetLayer(go, NGUIUtils.LAYER_UI);
                }
                else
                {
                   // A half sine over the pair index: 0 for the outer rigs and 1 for the middle
                   // one. A single mech gets 0.
                   float fakeScaleFactor = (mechCount != 1) ? UnityEngine.Mathf.Sin ((rigAndComp / 2.0f) / (mechCount - 1) * UnityEngine.Mathf.PI) : 0.0f;
		           // Raises the factor to the fourth power. With 3 mechs the middle rig gets yPos
		           // -60, zPos -350 and scale 61.6 × 1.2 = 73.92, while the outer rigs (sin 0 and
		           // sin π ≈ 0) stay at scale 61.6 and y -147.
		           fakeScaleFactor *= fakeScaleFactor * fakeScaleFactor * fakeScaleFactor;
                   float yPos = fakeScaleFactor * -60.0f;
                   float zPos = -fakeScaleFactor * 350.0f;
                   float scale = 61.6f * (1.0f + fakeScaleFactor * 0.2f);
                   go = units.UnitFactory.createDisplayMech(mechT, mechContentBox.gameObject, scale);
                   template_pos = new Vector3(xPos, -147 + yPos, zPos);
                   tempalte_rot = Quaternion.Euler(10, 0, 0);
                   // Rip offset 
                   if(template.Items.Length == 6)
                   {
                        // Exactly 6 items means 3 rigs: fixed heights and yaws of 190, 180 and
                        // 170, with the first rig mirrored through a -1 x scale.
                        template_pos.y = riprimandYPos[rigIndex];
                        tempalte_rot = Quaternion.Euler(10, riprimandYRot[rigIndex], 0);
                        go.transform.localScale = new Vector3(go.transform.localScale.x * riprimandScaleFactor[rigIndex], go.transform.localScale.y, go.transform.localScale.z);
                   }                                    
                }
                if (template.Weapons != null)
                {
                    // A bundle weapon replaces only the first loadout slot.
                    loadout[0] = template.Weapons[rigIndex];
                }
                string allianceId = null; 
                if(template.Alliances != null)
                {
                    allianceId = template.Alliances[rigIndex];
                    Transform table = m_promoTransform.gameObject.getTransform("Table");
                    // The insignia sprite is picked by rigIndex from three names under "Table".
                    table = table.gameObject.getTransform(allianceInsigniaIds[rigIndex]);
                    UI.AllianceBadge.CreateOnSprite(table.gameObject, allianceId, true);
                }
                rigIndex ++;
                go.transform.localPosition = template_pos;
                go.transform.localRotation = tempalte_rot;

                // xPos advances only for placed rigs, so skipped pairs leave no gap.
                xPos += xPosOffset;    
                // Mesh and loadout are applied after placement, and the mesh gets the rig's
                // alliance id, which is null without alliances.
                componentTemplate.createMesh(go, null, false, true, allianceId);                
                MechTemplate.applyLoadout(loadout, mechT, go);                            
            }
            Transform quad = promoTransform.gameObject.getTransform ("Quad");
            // A QuadPos of zero means the default position (160, 30, 0).
            if(template.QuadPos != Vector3.zero)
            {
                quad.localPosition = template.QuadPos;
            }
            else
            {
                quad.localPosition = new Vector3(160, 30, 0);
            }

            if (template.RigPositions != null)
            {
                // With explicit positions the quad joins the rigs on the UI layer.
                UnityUtils.SetLayer(quad.gameObject, NGUIUtils.LAYER_UI);
            }

            UnityUtils.SetLUT(quad.gameObject, template.QuadLUT);
        }

        private void goCustomizeSkins()
        {
            world.ui.mechbay.CustomizeBay.HighlightSkin = true;
            // If the player owns none of the promoted mechs, the hangar opens on the player's
            // first mech instead.
            if (!ownPromotedTemplate())
            {
                Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                Mech firstOwnedMech = player.MechData.getFirstMech();
                promotedMechIds = new string [] { firstOwnedMech.Template.Id };
            }
            
            openHangar(promotedMechIds);

            // Raises OnAction after the fade has started, so the controller closes the popup while
            // the hangar is created later in the fade callback.
            onPopupButton();
        }

        private bool ownPromotedTemplate()
        {
            if (promotedMechIds == null)
            {
                return false;
            }

            Player player = Player.getPlayer(UserSerialization.ELocation.Home);            
            foreach(string mechId in promotedMechIds)
            {
                if(player.MechData.getMechWithTemplate(mechId) != null)
                {
                    return true;
                }
            }
            
            return false;
        }

        public static void openHangar(string [] mechIds)
        {
            Engine.LayerManager.Current.removeAll();

            // A 0.2-second fade out; the hangar is created only in the completion callback.
            rendering.FullScreenFade.FadeOut(() => onFadeToHangar(mechIds), 0.2f, false, false);
        }

        private static void onFadeToHangar (string [] mechIds)
        {            
            world.ui.mechbay.MechBayController mechBay = world.ui.mechbay.MechBayController.Create(false, null, null, null, "hangar_home");
            // Asks the mech bay to switch to the customize bay on these mech ids after it starts,
            // then fades back in.
            mechBay.switchToCustomizeBayAfterStart(mechIds);
            
            rendering.FullScreenFade.FadeIn(0.2f, false, false);
        }

        public override void Destroy()
        {
            base.Destroy();

            // Cleared because the array is static and would otherwise outlive this popup.
            promotedMechIds = null;
        }
    }
}
