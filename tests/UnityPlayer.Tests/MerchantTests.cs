using System.Linq;
using UnityEngine;
using Xunit;

namespace UnityPlayer.Tests
{
	public class MerchantTests
	{
		// Clicks the item's line in the merchant panel (other inventory lists have lines of the same names), then its buy or sell button.
		private static void Deal(InventoryItem item)
		{
			foreach (InventoryGuiItem line in Object.FindObjectsOfType<InventoryGuiItem>().Where(line => line.CurrentItem == item))
			{
				string path = line.name;
				for (Transform parent = line.transform.parent; parent != null; parent = parent.parent)
				{
					if (parent.name == "MerchantPanel")
					{
						Player.Run("click MerchantPanel/" + path + " OnItemButtonClick", "click MerchantPanel OnItemActionButtonClick", "frames 5");
						return;
					}
					path = parent.name + "/" + path;
				}
			}
		}

		[Fact]
		public void AnItemIsBoughtForItsPriceRefusedWithoutEnoughFoodThenSoldBack()
		{
			Player.NewGame();
			// A level up spends food first.
			Player.Run("click HeroItem0 OnLeftClick", "click HeroItem0 OnHeroesButtonClick", "click HeroStatsPanel OnLevelUpButtonClick", "frames 5", "click HeroItem0 OnHeroesButtonClick");
			DoorEvents.Open(DoorEvents.Next(), DoorEvents.Merchant);
			NPCMerchant merchant = Object.FindObjectsOfType<NPCMerchant>()[0];
			DoorEvents.Point(merchant);
			Player.Run("mouse 1", "frames 300");
			Assert.True(SingletonManager.Get<MerchantPanel>().IsVisible);
			Assert.Equal(FIDS.Food, merchant.CurrencyCfg.Currency);
			InventoryItem bought = merchant.CurrentInventory.Items[0];
			float food = global::Player.LocalPlayer.FoodStock - bought.GetCost(merchant);
			MerchantTests.Deal(bought);
			Assert.Equal(food, global::Player.LocalPlayer.FoodStock);
			Assert.DoesNotContain(bought, merchant.CurrentInventory.Items);
			InventoryItem tooDear = merchant.CurrentInventory.Items[0];
			Assert.True(food < tooDear.GetCost(merchant));
			MerchantTests.Deal(tooDear);
			Assert.Equal(food, global::Player.LocalPlayer.FoodStock);
			Assert.Contains(tooDear, merchant.CurrentInventory.Items);
			Player.Run("click MerchantPanel OnSwitchSellButtonClick", "frames 2");
			MerchantTests.Deal(bought);
			Assert.Equal(food + bought.GetSellingCostForCurrency(FIDS.Food), global::Player.LocalPlayer.FoodStock);
			Assert.Contains(bought, merchant.CurrentInventory.Items);
		}
	}
}
