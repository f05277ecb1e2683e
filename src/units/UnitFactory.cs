/*
 * Builds the objects the game spawns: structures, walls, enemies, player drones, mechs, power
 * effects, markers, scaffolding and small effects. Most methods load a prefab through
 * TemplateCache and instantiate it. They add body, locomotor and AI components configured from a
 * settings template, measure targeting bounds with setBounds, and map the Unity instance ID to a
 * game ID in ObjectManager. Home and away structures share CreateStructure, which alone raises
 * OnObjectCreated, and then add a comma-separated component list from their template. Init is
 * separate setup of static flags and global physics layer rules.
 */
using combat;
using ICSharpCode.SharpZipLib.GZip;
using System.Collections.Generic;
using settings;
using UnityEngine;
using units.states;
using utils;
using world;
using zonewar;

namespace units
{
    public class UnitFactory
    {
        public delegate void onObjectCreated(UnityEngine.GameObject obj);
        /// <summary>
        /// Raised with the new rig only from CreateStructure. Home and away structures fire it;
        /// walls, enemies, mechs and the other objects built here do not. A null value is skipped.
        /// </summary>
        public static onObjectCreated OnObjectCreated;

        /// <summary>
        /// Marker type codes read by CreateStructureModifierMarker. MODIFIER_MAX matches none of
        /// its branches.
        /// </summary>
        public const int MODIFIER_HEALTH = 0;
        public const int MODIFIER_RANGE = 1;
        public const int MODIFIER_WEAPON = 2;
        public const int MODIFIER_SPEED = 3;
        public const int MODIFIER_MAX = 4;

        public static bool MECH_PORTRAITS = false;
        /// <summary>
        /// Sets static flags on several AI and pad types and adds physics rules.
        /// IgnoreLayerCollision applies to every collider on those layers, so it needs to run
        /// before units on those layers interact.
        /// </summary>
        public static void Init()
        {
            StateMachineAI.LINK = true;
            ShowRangeModule.LINK = true;
            HomeStateMachineAI.LINK_CHILD = true;
            HomePadComponent.LINK = true;
            AwayPadComponent.CHILD_LINK = true;

            // remove the collision detection between the wall and the enemy unit so it won't interfere with the pathing
            UnityEngine.Physics.IgnoreLayerCollision(UnityEngine.LayerMask.NameToLayer("offensiveWall"), UnityEngine.LayerMask.NameToLayer("enemyUnit"));

            // remove the collision detection between the fx to everything else
            int fxLayer = UnityEngine.LayerMask.NameToLayer("fx");
            // The fx layer ignores itself, enemy units and mechs. Its collisions with other layers
            // are not changed here.
            UnityEngine.Physics.IgnoreLayerCollision(fxLayer, UnityEngine.LayerMask.NameToLayer("fx"));
            UnityEngine.Physics.IgnoreLayerCollision(fxLayer, UnityEngine.LayerMask.NameToLayer("enemyUnit"));
            UnityEngine.Physics.IgnoreLayerCollision(fxLayer, UnityEngine.LayerMask.NameToLayer("mech"));
        }

        /// <summary>
        /// Shared first step for structures. It looks up the ObjectTemplate, loads and instantiates
        /// its prefab, sets the Pristine mode, maps the Unity instance ID to the game ID and raises
        /// OnObjectCreated. A missing template key or prefab is reported through Logger.Crash.
        /// </summary>
        private static UnityEngine.GameObject CreateStructure(string templateName, int id, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation)
        {
            if (!settings.ObjectTemplate.Templates.ContainsKey(templateName))
            {
                Logger.Crash("unable to find object template "+templateName);
            }

            settings.ObjectTemplate template = settings.ObjectTemplate.Templates[templateName];
            UnityEngine.Object resource = utils.TemplateCache.getTemplate(template.Template);

            if (resource == null)
            {
                Logger.Crash("unable to find unity resource " + template.Template);
            }

            UnityEngine.GameObject rig = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(resource, position, rotation);
            utils.UnityUtils.setMode(rig, "Pristine");
            // The mapping is made before OnObjectCreated, so listeners can already look the rig up
            // by ID.
            Engine.ObjectManager.instance.updateMapping(rig.GetInstanceID(), id);

            if (OnObjectCreated != null)
            {
                OnObjectCreated(rig);
            }

            return rig;
        }

        /// <summary>
        /// Home variant. After CreateStructure it stores the template name in a StoredDataModule
        /// and may update the command ship level. It then adds HomeComponents, passes the name to a
        /// GPUSkin and to root SetTemplateName receivers, and randomizes the Idle frame. Finally it
        /// adds the template's Score to the local player's defense score.
        /// </summary>
        public static UnityEngine.GameObject CreateHomeStructure(string templateName, int id, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation)
        {
            UnityEngine.GameObject rig = CreateStructure(templateName, id, position, rotation);
            ObjectTemplate template = ObjectTemplate.Templates[templateName];

            StoredDataModule info = rig.AddComponent<StoredDataModule>();
            info.Template = templateName;

            // The player's command ship sets the level that the resource caps and upgrades follow.
            if (template is CommandShipObjectTemplate)
            {
                meta.SessionStatus.CommandShipLevel = UpgradeMatrix.getLevel(templateName);
            }

            addComponent(rig, template.HomeComponents);

            GPUSkin skin = rig.GetComponentInChildren<GPUSkin>();

            if (skin != null)
            {
                skin.SetTemplateName(templateName);
            }

            // SendMessage reaches only components on the root object. The away path uses
            // BroadcastMessage, which also reaches children. Missing receivers are allowed.
            rig.SendMessage("SetTemplateName", templateName, UnityEngine.SendMessageOptions.DontRequireReceiver);
           
            UnityUtils.setRandomAnimationFrame(rig, "Idle");

            ZoneWarManager.LocalPlayerDefenseScore += template.Score;
            return rig;
        }

        /// <summary>
        /// Adds each comma-separated type name with Unity's string-based AddComponent. A null or
        /// empty list adds nothing. Entries are not trimmed, so spaces around commas become part of
        /// the type names.
        /// </summary>
        private static void addComponent(UnityEngine.GameObject structure, string componentList)
        {
            if (componentList != null && componentList.Length > 0)
            {
                string[] components = componentList.Split(',');
                foreach (string component in components)
                {
                    structure.AddComponent(component);
                }
            }
        }

        /// <summary>
        /// Away variant. After CreateStructure it picks a body module, optionally adds a Locomotor,
        /// and adds AwayComponents. It then configures any UnitAI and its bounds, broadcasts the
        /// template name, and adds the template's Score to the target player's defense score.
        /// </summary>
        public static UnityEngine.GameObject CreateAwayStructure(string templateName, int id, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation)
        {
            UnityEngine.GameObject structure = CreateStructure(templateName, id, position, rotation);
            ObjectTemplate template = ObjectTemplate.Templates[templateName];

            BodyModule body = null;
            bool tutorialCombat = Tutorial.isTutorialCombat();
            // A template with a weapon or waves gets a DefenseBodyModule, which is told whether
            // this is tutorial combat. Otherwise tutorial combat gets an AwayTutorialBodyModule,
            // and everything else gets a plain BodyModule. Base health is then set on whichever
            // body was chosen.
            if (template.Weapon != null || template.Waves != null)
            {
                body = structure.AddComponent<DefenseBodyModule>();
                (body as DefenseBodyModule).setTemplateId(templateName, tutorialCombat);
            }
            else if (tutorialCombat)
            {
                body = structure.AddComponent<AwayTutorialBodyModule>();
            }
            else
            {
                body = structure.AddComponent<BodyModule>();
            }
            body.setBaseHealth(template.BaseHealth);

            // A negative RotateSpeed means no Locomotor is added. A value of 0 still adds one,
            // with zero turn speed.
            if (template.RotateSpeed >= 0)
            {
                Locomotor locomotor = structure.AddComponent<Locomotor>();
                locomotor.RotateSpeed = template.RotateSpeed;
            }

            addComponent(structure, template.AwayComponents);

            // UnitAI is looked up after AwayComponents are added, so an AI from either the prefab
            // or that list is found. Without one, neither template data nor bounds are set.
            UnitAI ai = structure.GetComponent<UnitAI>();

            if (ai != null)
            {
                ai.SetTemplateData(templateName, template);

                setBounds(structure, ai);
            }

            // BroadcastMessage also reaches the structure's child objects.
            structure.BroadcastMessage("SetTemplateName", templateName, UnityEngine.SendMessageOptions.DontRequireReceiver);
            ZoneWarManager.TargetPlayerDefenseScore += template.Score;
            return structure;
        }

        /// <summary>
        /// Builds a wall on a new empty GameObject instead of a prefab, so it holds only what
        /// AwayComponents add. It bypasses CreateStructure, so it gets no Pristine mode and no
        /// OnObjectCreated, and its ID mapping is made at the end.
        /// </summary>
        public static UnityEngine.GameObject CreateAwayWall(string templateName, int id, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation, UnityEngine.GameObject mesh)
        {
            ObjectTemplate template = ObjectTemplate.Templates[templateName];

            UnityEngine.GameObject wall = new UnityEngine.GameObject();
            wall.transform.position = position;
            wall.transform.rotation = UnityEngine.Quaternion.identity;
            // PathType 1 puts the wall on offensiveWall, which Init set to ignore collisions with
            // enemyUnit. Any other value uses the wall layer.
            if (template.PathType == 1)
            {
                wall.layer = UnityEngine.LayerMask.NameToLayer("offensiveWall");
            }
            else
            {
                wall.layer = UnityEngine.LayerMask.NameToLayer("wall");
            }

            BodyModule body = null;
            // A BaseHealth of 0 adds no body. In that case CurrentHealth is not set from a body
            // and no body is linked to the AI.
            if (template.BaseHealth != 0)
            {
                body = wall.AddComponent<MiniBodyModule>();
                body.setBaseHealth(template.BaseHealth);
            }

            addComponent(wall, template.AwayComponents);

            UnitAI ai = wall.GetComponent<UnitAI>();
            if (ai != null)
            {
                ai.SetTemplateData(templateName, template);
                if (body != null)
                {
                    // Copied after setBaseHealth, so the AI starts at the body's base value.
                    ai.CurrentHealth = body.BaseHealth;
                    body.AI = ai;
                }
                setBounds(wall, ai);
            }

            Engine.ObjectManager.instance.updateMapping(wall.GetInstanceID(), id);
            return wall;
        }

        /// <summary>
        /// Spawns an enemy from an EnemyTemplate on the enemyUnit layer, adding a MiniBodyModule, a
        /// Locomotor and a collision module. It wires the prefab's EnemyAI to the template and
        /// body, maps the IDs, and queues a creation sound tied to the spawner ID. The prefab must
        /// carry a root collider and an EnemyAI, because both are read without null checks.
        /// </summary>
        public static UnityEngine.GameObject CreateEnemy(string templateName, int spawnerId, int id, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation)
        {
            if (!settings.EnemyTemplate.Templates.ContainsKey(templateName))
            {
                Logger.Crash("unable to find enemy template " + templateName);
            }

            settings.EnemyTemplate template = settings.EnemyTemplate.Templates[templateName];

            // This second check covers a key that is present but holds a null value.
            if (template == null)
            {
                Logger.Crash("unable to find enemy template " + templateName);
            }

            UnityEngine.Object resource = utils.TemplateCache.getTemplate(template.Template);

            if (resource == null)
            {
                Logger.Crash("unable to find enemy resource " + template.Template);
            }

            UnityEngine.GameObject enemy = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(resource, position, rotation);
            enemy.layer = UnityEngine.LayerMask.NameToLayer("enemyUnit");

            BodyModule body = enemy.AddComponent<MiniBodyModule>();
            body.setBaseHealth(template.BaseHealth);

            Locomotor locomotor = enemy.AddComponent<Locomotor>();
            locomotor.MaxSpeed = template.MaxSpeed;
            locomotor.Acceleration = template.Acceleration;
            locomotor.RotateSpeed = template.RotateSpeed;
            locomotor.Hover = template.Hover;
            // Radius is half the collider's world-space width along X; for example, a collider 3
            // units wide gives 1.5.
            locomotor.Radius = enemy.collider.bounds.size.x * 0.5f;
            // add enemy metadata to AI instance here
            EnemyAI ai = enemy.GetComponent<EnemyAI>();
            ai.Template = template;
            ai.CurrentHealth = body.BaseHealth;
            // Large is queried only after Radius has been assigned above.
            ai.Large = locomotor.isLarge();

            body.AI = ai;

            CollisionModule.addModule(enemy);

            setBounds(enemy, ai);

            Engine.ObjectManager.instance.updateMapping(enemy.GetInstanceID(), id);

            Engine.audio.AudioManager.Instance.queue("droneCreate", spawnerId);
            return enemy;
        }

        /// <summary>
        /// Spawns a player drone from an EnemyTemplate with the same body and locomotor settings as
        /// CreateEnemy. It does not change the layer or assign Locomotor.Radius. The prefab's
        /// PlayerDroneAI gets the owning mech's special ability template, and the home player's
        /// components are applied last, after the mapping.
        /// </summary>
        public static UnityEngine.GameObject CreatePlayerUnit(Mech mech, string templateName, int id, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation, int lutIndex)
        {
            if (!settings.EnemyTemplate.Templates.ContainsKey(templateName))
            {
                Logger.Crash("unable to find enemy template " + templateName);
            }

            settings.EnemyTemplate template = settings.EnemyTemplate.Templates[templateName];

            if (template == null)
            {
                Logger.Crash("unable to find enemy template " + templateName);
            }

            UnityEngine.Object resource = utils.TemplateCache.getTemplate(template.Template);

            if (resource == null)
            {
                Logger.Crash("unable to find unit resource " + template.Template);
            }

            UnityEngine.GameObject unit = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(resource, position, rotation);

            BodyModule body = unit.AddComponent<MiniBodyModule>();
            body.setBaseHealth(template.BaseHealth);

            Locomotor locomotor = unit.AddComponent<Locomotor>();
            locomotor.MaxSpeed = template.MaxSpeed;
            locomotor.Acceleration = template.Acceleration;
            locomotor.RotateSpeed = template.RotateSpeed;
            locomotor.Hover = template.Hover;

            // add enemy metadata to AI instance here
            PlayerDroneAI ai = unit.GetComponent<PlayerDroneAI>();
            ai.MechAbilityTemplate = SpecialAbilityTemplate.getTemplate(mech.Template.SpecialAbility);
            ai.Template = template;

            setBounds(unit, ai);

            // The FXGlow child is optional. When present, its material gets the explosion LUT
            // texture and lutIndex plus 0.5, so index 2 is sent as 2.5.
            UnityEngine.Transform glow = UnityUtils.getTransform(unit, "FXGlow");

            if (glow != null)
            {
                glow.renderer.material.SetTexture("_LUTTex", TextureCache.getTexture("fx:textures/ExplosionLUTs"));
                glow.renderer.material.SetFloat("_LUTIndex", lutIndex + 0.5f);
            }

            Engine.ObjectManager.instance.updateMapping(unit.GetInstanceID(), id);

            // Applies the home player's components for this mech to the unit. The final argument
            // is true here, while CreateMech passes false.
            world.Player.getPlayer(world.UserSerialization.ELocation.Home).applyComponents(mech, unit, true);

            return unit;
        }

        /// <summary>
        /// Builds a decoy from the power template's DecoyRig settings, which supply the prefab path
        /// and health. The AI gets a UnitTemplate built in code, with Id and Template both
        /// decoyRig, plus the power's stats. The rig is then mapped to the given ID.
        /// </summary>
        public static UnityEngine.GameObject CreateDecoyRig(UnityEngine.Vector3 position, int id, PowerTemplate powerTemplate)
        {
            UnityEngine.Object resource = utils.TemplateCache.getTemplate(SettingsReader.getPossibleString(powerTemplate.DecoyRig, "Template"));
            UnityEngine.GameObject rig = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(resource, position, UnityEngine.Quaternion.identity);

            UnityEngine.ParticleSystem particles = rig.GetComponentInChildren<UnityEngine.ParticleSystem>();
            if (particles != null)
            {
                // Only the first ParticleSystem found in the hierarchy is resized.
                particles.startSize = 6.14f;
            }

            UnitTemplate enemyTemplate = new UnitTemplate();
            enemyTemplate.Id = "decoyRig";
            enemyTemplate.Template = "decoyRig";

            DecoyRigAI ai = rig.AddComponent<DecoyRigAI>();
            ai.Template = enemyTemplate;
            ai.setStats(powerTemplate);

            BodyModule body = rig.AddComponent<BodyModule>();
            body.setBaseHealth(SettingsReader.getPossibleInt(powerTemplate.DecoyRig, "Health"));

            Engine.ObjectManager.instance.updateMapping(rig.GetInstanceID(), id);
            return rig;
        }

        public static UnityEngine.GameObject CreateMagneticRift(UnityEngine.Vector3 position, int id, PowerTemplate powerTemplate)
        {
            // Loads the prefab named in the power's MagneticRift settings, adds MagneticRiftAI
            // with the power's stats, and plays the deploy animation.
            UnityEngine.Object resource = utils.TemplateCache.getTemplate(SettingsReader.getPossibleString(powerTemplate.MagneticRift, "Template"));
            UnityEngine.GameObject rig = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(resource, position, UnityEngine.Quaternion.identity);

            PowerAI ai = rig.AddComponent<MagneticRiftAI>();
            ai.setStats(powerTemplate);
            utils.UnityUtils.playAnimation(rig, "MagneticRiftDeploy", false);
            return rig;
        }

        public static UnityEngine.GameObject CreateSpeedBoost(UnityEngine.Vector3 position, int id, PowerTemplate powerTemplate)
        {
            UnityEngine.Object resource = utils.TemplateCache.getTemplate(SettingsReader.getPossibleString(powerTemplate.SpeedBoost, "Template"));
            UnityEngine.GameObject rig = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(resource, position, UnityEngine.Quaternion.identity);

            // The marker child is optional. When found, it is sized from the power's radius before
            // the AI is attached.
            SpeedBoostMarkerBehaviour boostMarker = rig.GetComponentInChildren<SpeedBoostMarkerBehaviour>();
            if (boostMarker != null)
            {
                boostMarker.Initialize(powerTemplate.Radius());
            }

            PowerAI ai = rig.AddComponent<SpeedBoostAI>();
            ai.setStats(powerTemplate);
            return rig;
        }

        /// <summary>
        /// No prefab is loaded. The result is an empty object named DisableFX at the position,
        /// carrying only DisableAI with the power's stats.
        /// </summary>
        public static UnityEngine.GameObject CreateDisable(UnityEngine.Vector3 position, int id, PowerTemplate powerTemplate)
        {
            UnityEngine.GameObject rig = new UnityEngine.GameObject("DisableFX");
            rig.transform.position = position;
            PowerAI ai = rig.AddComponent<DisableAI>();
            ai.setStats(powerTemplate);
            return rig;
        }

        /// <summary>
        /// Spawns the rescue bot at the mech's position. The prefab must contain a RescueBotModule
        /// somewhere in its hierarchy, which receives the mech, the bot's root object and the
        /// destroy flag.
        /// </summary>
        public static void CreateRescueBot(UnityEngine.GameObject mech, bool destroyMech)
        {
            UnityEngine.Object container = TemplateCache.getTemplate("units_misc:RescueBot/RescueBot");
            UnityEngine.GameObject botContainerObject = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(container, mech.transform.position, UnityEngine.Quaternion.identity);
            RescueBotModule module = botContainerObject.GetComponentInChildren<RescueBotModule>();
            module.Target = mech;
            module.Bot = botContainerObject;
            module.DestroyTarget = destroyMech;
        }

        /// <summary>
        /// Returns the added BuilderModule rather than the GameObject; callers reach the object
        /// through the module.
        /// </summary>
        public static BuilderModule CreateBuilder(UnityEngine.Vector3 pos)
        {
            UnityEngine.Object builderContainer = TemplateCache.getTemplate("units_misc:Builder/Builder01");
            UnityEngine.GameObject builderObj = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(builderContainer, pos, UnityEngine.Quaternion.identity);

            BuilderModule builderModule = builderObj.AddComponent<BuilderModule>();

            return builderModule;
        }

        /// <summary>
        /// Instantiates the marker at the origin, shifts its Builder_Upgrade child by
        /// BUILDING_ICON_OFFSET, then parents it so that pos is a local offset from parent. The
        /// FaceCamera rotation parent is the parent's own parent, which must exist, since it is
        /// read without the fallback CreateStructureModifierMarker uses.
        /// </summary>
        public static UnityEngine.GameObject CreateUpgradeMarker(UnityEngine.GameObject parent, UnityEngine.Vector3 pos)
        {
            UnityEngine.Object iconObj = utils.TemplateCache.getTemplate("misc:Prefabs/UpgradeMarker");
            UnityEngine.GameObject upgradeMarker = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(iconObj, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
            UnityUtils.SetTag(upgradeMarker, "fx");

            // Offset the node
            UnityEngine.Transform upgradeIcon = UnityUtils.getTransform(upgradeMarker, "Builder_Upgrade");
            UnityEngine.Vector3 pos1 = upgradeIcon.localPosition;
            pos1 = pos1 + ClientSettings.BUILDING_ICON_OFFSET;
            upgradeIcon.localPosition = pos1;

            rendering.FaceCamera faceCameraModule = upgradeMarker.AddComponent<rendering.FaceCamera>();
                
            faceCameraModule.RotationParent = parent.transform.parent.gameObject;

            upgradeMarker.transform.parent = parent.transform;
            upgradeMarker.transform.localPosition = pos;

            return upgradeMarker;
        }

        /// <summary>
        /// Picks a marker prefab by modifier code; codes other than health, range, speed and weapon
        /// match no branch. The marker is screen-aligned and rotates with the parent's parent, or
        /// with the parent itself when there is none. pos is local to parent.
        /// </summary>
        public static UnityEngine.GameObject CreateStructureModifierMarker(UnityEngine.GameObject parent, UnityEngine.Vector3 pos, int type)
        {
            string iconName = string.Empty;

            if (type == UnitFactory.MODIFIER_HEALTH)
            {
                iconName = "misc:Prefabs/HealthMarker";
            }
            else if (type == UnitFactory.MODIFIER_RANGE)
            {
                iconName = "misc:Prefabs/RangeMarker";
            }
            else if (type == UnitFactory.MODIFIER_SPEED)
            {
                iconName = "misc:Prefabs/SpeedMarker";
            }
            else if (type == UnitFactory.MODIFIER_WEAPON)
            {
                iconName = "misc:Prefabs/WeaponMarker";
            }

            UnityEngine.Object iconObj = utils.TemplateCache.getTemplate(iconName);

            UnityEngine.GameObject marker = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(iconObj,
                                                                               UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
            UnityUtils.SetTag(marker, "icon");

            rendering.FaceCamera faceCameraModule = marker.AddComponent<rendering.FaceCamera>();
            faceCameraModule.IsScreenAligned = true;
            faceCameraModule.RotationParent = (parent.transform.parent != null) ? parent.transform.parent.gameObject : parent;

            marker.transform.parent = parent.transform;
            marker.transform.localPosition = pos;

            return marker;
        }

        /// <summary>
        /// The slowed icon is the speed modifier marker.
        /// </summary>
        public static UnityEngine.GameObject CreateRigSlowedIcon(UnityEngine.GameObject parent, UnityEngine.Vector3 pos)
        {
            return CreateStructureModifierMarker(parent, pos, UnitFactory.MODIFIER_SPEED);
        }

        /// <summary>
        /// Loads a scaffold or upgrade prefab by size; for example, upgrade false with size 3 loads
        /// structures:Scaffolds/Prefabs/Scaffold3x3. ScaffoldingModule records the size and the
        /// Scaffold or Upgrade type name.
        /// </summary>
        public static UnityEngine.GameObject CreateScaffolding(UnityEngine.GameObject parent, int size, bool upgrade)
        {
            string scaffoldName = upgrade ? "Upgrade" : "Scaffold";
            UnityEngine.Object source = utils.TemplateCache.getTemplate("structures:Scaffolds/Prefabs/" + scaffoldName + size + "x" + size);
            UnityEngine.GameObject scaffolding = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(source);
            ScaffoldingModule module = scaffolding.AddComponent<ScaffoldingModule>();
            module.Size = size;
            module.Type = scaffoldName;
            if (parent != null)
            {
                scaffolding.transform.parent = parent.transform;
                scaffolding.transform.position = UnityEngine.Vector3.zero;
                scaffolding.transform.rotation = UnityEngine.Quaternion.identity;
                scaffolding.transform.localPosition = UnityEngine.Vector3.zero;

                // The local yaw cancels the parent's yaw, so under a parent turned 90 degrees
                // about Y only, the scaffold ends at world yaw 0. With no parent, the placement
                // from the prefab is kept.
                scaffolding.transform.localRotation = UnityEngine.Quaternion.Euler(0, -parent.transform.rotation.eulerAngles.y, 0);
            }

            return scaffolding;
        }

        /// <summary>
        /// Spawns a combat mech and maps it with updateMechMapping. It chooses the AI by special
        /// ability and adds a body, locomotor and shield. It then applies texture, bounds, the
        /// special ability and the home player's components, and turns any resulting speed change
        /// into a modifier. The base MaxSpeed is set before special.apply and applyComponents, so
        /// the comparison after both catches a change made by either.
        /// </summary>
        public static UnityEngine.GameObject CreateMech(Mech mech, int id, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation, bool reinforcement, string allianceInsignia)
        {
            UnityEngine.Object resource = utils.TemplateCache.getTemplate(mech.Template.Template);

            if (resource == null)
            {
                Logger.Crash("unable to find mech resource " + mech.Template.Template);
            }

            Player player = Player.getPlayer(world.UserSerialization.ELocation.Home);

            UnityEngine.GameObject mechObj = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(resource, position, rotation);
            mechObj.layer = UnityEngine.LayerMask.NameToLayer("mech");

            int instanceId = mechObj.GetInstanceID();

            Engine.ObjectManager.instance.updateMechMapping(instanceId, id);

            mechObj.BroadcastMessage("SetTemplateName", resource.name, UnityEngine.SendMessageOptions.DontRequireReceiver);

            // Add the AI
            PlayerAI ai = null;
            // A special ability name that begins with Drones selects DronesAI; any other name gets
            // a plain PlayerAI.
            if (mech.Template.SpecialAbility.StartsWith("Drones"))
            {
                ai = mechObj.AddComponent<DronesAI>();
            }
            else
            {
                ai = mechObj.AddComponent<PlayerAI>();
            }
            ai.Mech = mech;

            ai.Reinforcement = reinforcement;

            // Add the health
            MechBodyModule body;

            // When MetaMap reports the current sector as a mech challenge, the mech gets
            // ChallengeMechBodyModule.
            if (MetaMap.isMechChallenge(CombatState.MetaSectorId))
            {
                body = mechObj.AddComponent<ChallengeMechBodyModule>();
            }
            else
            {
                body = mechObj.AddComponent<MechBodyModule>();
            }
            body.setBaseHealth(mech.Template.BaseHealth);
            body.Mech = mech;
            body.Offset = 0;
            body.AI = ai;
            // Read after setBaseHealth, so the AI starts at the body's full base health.
            ai.CurrentHealth = body.BaseHealth;

            // Add the basic locomotor behaviours
            Locomotor locomotor = mechObj.AddComponent<Locomotor>();
            locomotor.MaxSpeed = mech.Template.MaxSpeed;
            locomotor.Acceleration = mech.Template.Acceleration;
            locomotor.RotateSpeed = mech.Template.RotateSpeed;
            locomotor.Offensive = true;

            // Add the shield
            ShieldBehavior shield = mechObj.AddComponent<ShieldBehavior>();

            // Load the textures
            if (mech.Template.Texture != null)
            {
                UnityUtils.setTexture(mechObj, TextureCache.getTexture(mech.Template.Texture));
            }

            // Calculate bounds e.g. anything that should be targetable or broadcast on probes
            setBounds(mechObj, ai);

            // Handle Special Abilities
            SpecialAbilityTemplate special = SpecialAbilityTemplate.Templates[mech.Template.SpecialAbility];

            // The special ability and player components are applied after setBounds has run, so
            // anything they add is not counted in the bounds.
            special.apply(mech.Template, mechObj);

            player.applyComponents(mech, mechObj, false, allianceInsignia);

            // A changed MaxSpeed becomes a GlobalSpeedModifier ratio, and MaxSpeed returns to the
            // template value. For example, a template speed of 4 raised to 5 gives a modifier of
            // 1.25, and MaxSpeed is set back to 4.
            if (locomotor.MaxSpeed != mech.Template.MaxSpeed)
            {
                float multiplier = locomotor.MaxSpeed / mech.Template.MaxSpeed;
                ai.addSpeedModifier(new GlobalSpeedModifier(multiplier));
                locomotor.MaxSpeed = mech.Template.MaxSpeed;
            }

            // In tutorial, if your total number of mechs (active + queued) is less than 2, there's nothing else you can do (you'll run out of active and queued mech), so always slow your mech down.
            if (ClientSettings.TutorialSpeedModifier != 0 && player.MechData.totalMechs() < 2)
            {
                // The only gate is a nonzero TutorialSpeedModifier with fewer than two total
                // mechs; no tutorial state is checked in this method. The setting is used directly
                // as the modifier value.
                ai.addSpeedModifier(new GlobalSpeedModifier(ClientSettings.TutorialSpeedModifier));
            }

            return mechObj;
        }

        /// <summary>
        /// Stores targeting bounds on the AI. EnemyWallAI gets a fixed centre of (0, 0.7, 0) and
        /// unit size. Any other AI gets the union of child renderer bounds not tagged fx or
        /// particle, with the centre stored relative to the object's position.
        /// </summary>
        private static void setBounds(UnityEngine.GameObject obj, UnitAI ai)
        {
            if (ai is EnemyWallAI)
            {
                ai.BoundsCenter = new UnityEngine.Vector3(0, 0.7f, 0);
                ai.Bounds = UnityEngine.Vector3.one;
            }
            else
            {
                // first keeps the default Bounds, which is centred at the origin, out of the
                // union. Encapsulating into it would stretch the box to include the world origin.
                bool first = true;
                UnityEngine.Bounds bounds = new UnityEngine.Bounds();

                UnityEngine.Renderer[] renderers = obj.GetComponentsInChildren<UnityEngine.Renderer>();

                foreach (UnityEngine.Renderer renderer in renderers)
                {
                    if (renderer.tag != "fx" && renderer.tag != "particle")
                    {
                        if (first)
                        {
                            bounds = renderer.bounds;
                            first = false;
                        }
                        else
                        {
                            bounds.Encapsulate(renderer.bounds);
                        }
                    }
                }

                // The offset is a world-space difference and is not rotated into local space. For
                // example, renderers centred at (0,1,0) and (2,1,0), each of size 2, give min
                // (-1,0,-1) and max (3,2,1), so the centre is (1,1,0) and the size (4,2,2). With
                // the object at the origin, BoundsCenter is (1,1,0). With no qualifying renderer,
                // the centre is zero and the size is one.
                ai.BoundsCenter = (first) ? UnityEngine.Vector3.zero : (bounds.center - obj.transform.position);
                ai.Bounds = (first) ? UnityEngine.Vector3.one : bounds.size;
            }
        }

        /// <summary>
        /// Builds a display-only copy of a mech under parent. It is scaled from the prefab's own
        /// scale, placed 320 units below the parent in local space, turned to world yaw 180,
        /// textured and given its special ability. Its collider is disabled, the hip turret link is
        /// zeroed when an anim controller exists, and a root GPUSkin is deactivated.
        /// </summary>
        public static UnityEngine.GameObject createDisplayMech(settings.MechTemplate template, UnityEngine.GameObject parent, float scale)
        {
            UnityEngine.Object resource = utils.TemplateCache.getTemplate(template.Template);
            UnityEngine.GameObject mechObj = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(resource);

            // Captured before any change, so scale multiplies the prefab's own scale; for example,
            // 0.5 halves each axis.
            UnityEngine.Vector3 scaleVector = mechObj.transform.localScale;
            mechObj.BroadcastMessage("SetTemplateName", resource.name, UnityEngine.SendMessageOptions.DontRequireReceiver);

            // Setup the transform
            if (parent != null)
            {
                UnityUtils.SetLayer(mechObj, parent.layer); // set to same layer as parent
                mechObj.transform.parent = parent.transform;
            }
            mechObj.transform.position = UnityEngine.Vector3.zero;
            mechObj.transform.localPosition = new UnityEngine.Vector3(0, -320f, 0);
            mechObj.transform.localRotation = UnityEngine.Quaternion.identity;

            // This world rotation is set after localRotation and overrides it, so the final facing
            // ignores the parent's rotation.
            mechObj.transform.rotation = UnityEngine.Quaternion.Euler(0, 180, 0); // rotate 180 degrees about Y to face the camera
            mechObj.transform.localScale = scaleVector * scale;

            // load the textures
            if (template.Texture != null)
            {
                UnityUtils.setTexture(mechObj, TextureCache.getTexture(template.Texture));
            }

            // Handle Special Abilities
            SpecialAbilityTemplate special = SpecialAbilityTemplate.Templates[template.SpecialAbility];

            special.apply(template, mechObj);

            // The prefab must have a root collider, because it is read without a null check.
            mechObj.collider.enabled = false;

            MechAnimController ac = mechObj.GetComponent<MechAnimController>();

            if (ac != null) // could be a builder, which has no anim controller
            {
                ac.HipTurretLink = 0f;
            }

            GPUSkin skin = mechObj.GetComponent<GPUSkin>();

            if (skin != null)
            {
                skin.Active = false;
            }

            return mechObj;
        }

        /// <summary>
        /// Returns null when WorldSerializer already has a marker for data at this position, so
        /// callers must handle null. data must be a Dictionary&lt;string, object&gt; holding the
        /// template name under t. The upgrade root of that name selects the MechTemplate and its
        /// InvasionMarker prefab. The new marker gets a MechMarkerModule and is registered with
        /// ObjectManager.
        /// </summary>
        public static UnityEngine.GameObject CreateMechMarker(object data, UnityEngine.Vector3 position)
        {
            if (WorldSerializer.markerExists(data, position))
            {
                return null;
            }

            Dictionary<string, object> map = data as Dictionary<string, object>;
            string root = UpgradeMatrix.getRoot(map["t"].ToString());
            MechTemplate template = MechTemplate.getTemplate(root);

            UnityEngine.Object resource = utils.TemplateCache.getTemplate(template.InvasionMarker);
            UnityEngine.GameObject mechObj = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(resource, position, UnityEngine.Quaternion.identity);

            mechObj.AddComponent<MechMarkerModule>();

            Engine.ObjectManager.instance.AddMechMarker(mechObj);

            return mechObj;
        }

        public static UnityEngine.GameObject createDropShip(UnityEngine.Vector3 position)
        {
            UnityEngine.Object resource = utils.TemplateCache.getTemplate("units_misc:DropShip/DropShip");
            // Instantiates the prefab at position with identity rotation; no components or ID
            // mapping are added.
            UnityEngine.GameObject dropShipObj = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(resource, position, UnityEngine.Quaternion.identity);

            return dropShipObj;
        }

        public static void createZing(UnityEngine.Transform parent)
        {
            // The highlight is parented to the given transform at zero local position and unit
            // scale, and carries a TimedDie with a Timeout of 1.0.
            UnityEngine.GameObject zing = UnityUtils.createUIObject("UI/Game/ButtonHighlight");
            zing.transform.parent = parent;
            zing.transform.position = UnityEngine.Vector3.zero;
            zing.transform.localPosition = UnityEngine.Vector3.zero;
            zing.transform.localScale = UnityEngine.Vector3.one;
            TimedDie die = zing.AddComponent<TimedDie>();
            die.Timeout = 1.0f;
        }
    }
}
