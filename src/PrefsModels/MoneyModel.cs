/*
 * Stores the player's coins and rating points in anti-cheat obscured ints, seeded from the game's
 * start settings. Each setter fires OnMoneyChanged and then saves, but only on a real change.
 * PostLoad grants the Gold DLC bonus once, guarded by the saved isDLCMoneyApplied flag.
 */
using System;
using DB.Meta;
using DI;
using GameOverlay;
using SimpleJSON;

namespace PrefsModels
{
	public class MoneyModel : BasePrefsModel
	{
		[JsonIgnore]
		public event Action<int, ECurrencyType> OnMoneyChanged;

		private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_moneyCoins;
		private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_ratingPoints;
		public bool isDLCMoneyApplied;

		public int coins
		{
			get
			{
				return m_moneyCoins;
			}
			set
			{
				if (m_moneyCoins != value)
				{
					m_moneyCoins = value;
					// Listeners are notified before the save.
					this.OnMoneyChanged?.Call(value, ECurrencyType.Coins);
					Save();
				}
			}
		}

		public int ratingPoints
		{
			get
			{
				return m_ratingPoints;
			}
			set
			{
				if (m_ratingPoints != value)
				{
					m_ratingPoints = value;
					this.OnMoneyChanged?.Call(value, ECurrencyType.RatingPoints);
					Save();
				}
			}
		}

		public MoneyModel()
		{
			// Only the coins field gets a new crypto key here.
			m_moneyCoins.ApplyNewCryptoKey();
			GlobalGameSettings single = DependencyInjector.Resolve<DB.BaseModel>().GetSingle<GlobalGameSettings>();
			m_moneyCoins = single.startCoins;
			m_ratingPoints = single.startRatingPoints;
		}

		public override void PostLoad()
		{
			base.PostLoad();
			ApplyDLCMoney();
		}

		protected override bool CompareRecovePrefs(BasePrefsModel reserveModel)
		{
			if (!(reserveModel is MoneyModel moneyModel))
				return true;

			// Both currencies must match for the reserve to compare equal.
			return coins == moneyModel.coins && m_ratingPoints == moneyModel.m_ratingPoints;
		}

		public void ApplyDLCMoney()
		{
			if (isDLCMoneyApplied)
				return;

			var overlay = Overlay.instance;

			if (overlay.IsDLCInstalled(DLCCode.Gold))
			{
				var globalSettings = DependencyInjector.Resolve<DB.BaseModel>().GetSingle<GlobalGameSettings>(); 
				// The flag is set before adding, so the bonus is granted once. For example, 1000
				// coins with goldMoney 500 become 1500 through the coins setter.
				isDLCMoneyApplied = true;
				coins += globalSettings.goldMoney;
				Save();
			}
		}

		public int GetMoney(ECurrencyType type)
		{
			// Any type other than RatingPoints reads coins.
			return type == ECurrencyType.RatingPoints ? (int)m_ratingPoints : (int)m_moneyCoins;
		}

		public void SetMoney(ECurrencyType type, int money)
		{
			if (type == ECurrencyType.RatingPoints) ratingPoints = money; else coins = money;
		}
	}
}
