/*
 * Parses the config dictionary into the static template and settings classes after the config and
 * localizer jobs, then destroys the config. The Init calls run in the written order inside one
 * try, so an exception at any of them skips every later call, including ConfigManager.destroy.
 * Promo-dependent settings are refreshed through promoOnReady once PromoManager reports that it is
 * ready.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using settings;
using units;

using combat;

using world;

using utils;
using global;

using Engine.audio;

public class InitTemplates: utils.BatchJob {

	public InitTemplates () : base () {
		AddDependency (typeof (InitConfig));
		AddDependency (typeof (InitLocalizer));
	}

	public override void Perform() {

		Dictionary<string,object> config = ConfigManager.config;

		bool parsed = false;

		try {
			settings.QualitySettings.Init( config);		
			UnitFactory.Init();
			UpgradeMatrix.PreInit();
			PromoSettings.Init( config);
			ClientSettings.Init( config);
			CapTemplate.Init( config);
			CritTemplate.Init( config);
			ArmorTemplate.Init( config);
			WeaponTemplate.Init( config);
			StateMachineTemplate.Init( config);
			ObjectTemplate.Init( config);
			SpecialAbilityTemplate.Init( config);
			Settings.Init( config);
			MechTemplate.Init( config);
			EnemyTemplate.Init( config);
			SpawnWavesSettings.Init( config);
			SkinColors.Init( config);
			ComponentTemplate.InitComponents( config);
			BoostTemplate.InitBoosts( config);
			UpgradeMatrix.Init( config);
			SoundTemplate.Init( config);
			MeritTemplate.Init( config);
			ProjectileTemplate.Init( config);
			Tutorial.Init( config);
			TerrainTileTemplate.Init( config);
			Rewards.Init( config);
			BubbleTemplate.Init( config);
			LoadoutTemplate.Init( config);
			TutorialSequences.Init( config);
			StructureModifiers.Init(config);
			BundleTemplate.Init(config);
			BalanceSettings.Init( config);
			PowerTemplate.InitTemplates ( config);
			ObjectivesTemplate.Init( config);
			MetaMap.Init( config);
			MetaMapScripts.Init( config);
			AllianceFlag.Init( config);
			Regions.Init( config);
			StaticCacheSettings.Init( config);
			ZoneWarSettings.Init( config);
		
			DecalManager.Init();

			Platform.PromoManager.onReady += promoOnReady;
			// If promos are already ready, the handler runs now; it unsubscribes itself first, so
			// it runs at most once even if onReady fires later.
			if( Platform.PromoManager.isReady) {
				promoOnReady();
			}

			ConfigManager.destroy();
			parsed = true;
			OnComplete();
		} catch (Exception e) {
			Logger.Exception( e);
			// A throw from a job that OnComplete starts must not complete this job twice.
			if (!parsed)
				OnComplete();
		}
	}

	private void promoOnReady() {
		Platform.PromoManager.onReady -= promoOnReady;

		Settings.promoOnReady();
		ObjectTemplate.promoOnReady();
		MechTemplate.promoOnReady();
	}
}
