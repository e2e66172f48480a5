using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace UnityPlayer.Tests
{
	public class EquipmentTests
	{
		private static float AttackPowerAndDefense(SimMonoBehaviour unit)
		{
			return unit.GetSimPropertyValue(SimulationProperties.AttackPower) + unit.GetSimPropertyValue(SimulationProperties.Defense);
		}

		// A new game from the main menu on the floor of seed 2, where the first room opened holds a hero item: the heroes open it and loot the item into the backpack.
		internal static InventoryItem FindItem()
		{
			Player.NewGame(2);
			Door door = Door.OpenableDoors[0];
			Player.Run("key BackQuote", "frames 2", string.Format(CultureInfo.InvariantCulture, "point Door[local] {0} {1}", door.transform.position.x, door.transform.position.z), "mouse 1", "frames 300");
			ItemHero found = UnityEngine.Object.FindObjectsOfType<ItemHero>().Single();
			Player.Run(string.Format(CultureInfo.InvariantCulture, "point Room_Sewer {0} {1}", found.transform.position.x, found.transform.position.z), "mouse 1", "frames 400");
			return SingletonManager.Get<Dungeon>().BackpackInventory.Items.Single();
		}

		[Fact]
		public void AnItemFoundBehindADoorIsEquippedFromTheBackpackAndUnequippedWithTheGuiClicks()
		{
			InventoryItem item = EquipmentTests.FindItem();

			// The status panel shows the first selected hero's slots beside the backpack; the item shows its tooltip, then it and the slot that holds it are clicked.
			Player.Run("key K", "frames 10");
			Hero hero = Hero.SelectedHeroes[0];
			int slot = Array.FindIndex(hero.EquipmentSlots, equipmentSlot => equipmentSlot.CanHoldItem(item));
			float before = EquipmentTests.AttackPowerAndDefense(hero);
			float bonus = item.SimulationObject.GetPropertyValue(SimulationProperties.AttackPower) + item.SimulationObject.GetPropertyValue(SimulationProperties.Defense);
			string backpackItem = "SubInventoryPanel/iventoryListContainer/InventoryList/InventoryTable/InventoryItem0";
			Assert.Contains("shown: GuiItemHeroTooltip", Player.Run("hover " + backpackItem));
			Player.Run("press " + backpackItem + "/ItemButton", "frames 5", "press HeroStatsPanel/equipmentPanel/equipmentTable/EquipmentSlot" + slot + "/ItemButton", "frames 30");
			Assert.Same(item, hero.EquipmentSlots[slot].EquippedItem);
			Assert.Empty(SingletonManager.Get<Dungeon>().BackpackInventory.Items);
			Assert.True(bonus > 0f);
			Assert.Equal(before + bonus, EquipmentTests.AttackPowerAndDefense(hero));

			Player.Run("click HeroStatsPanel/equipmentPanel/equipmentTable/EquipmentSlot" + slot + " OnUnequipButtonClick", "frames 30");
			Assert.Null(hero.EquipmentSlots[slot].EquippedItem);
			Assert.Same(item, SingletonManager.Get<Dungeon>().BackpackInventory.Items.Single());
			Assert.Equal(before, EquipmentTests.AttackPowerAndDefense(hero));
		}
	}
}
