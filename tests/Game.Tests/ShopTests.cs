/*
 * Runs the shop through its panels and buttons on the game thread. Each test starts a fresh
 * profile with EnterShop and ends with EndCampaign or a return to the main menu. Buying, selling
 * and item actions use the handler calls their buttons use. A frame runs after each selection, so
 * the info panel's buttons match the selected item before they are clicked. Items are found by
 * data id in the shop offer or in the cargo. Assertions read the cash, an item's Place and Level,
 * and cargo indexes. The first test also checks that the fixture logged no new error lines.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SyreVel;
using SyreVel.JnG;
using SyreVel.Menu;
using Xunit;

namespace Game.Tests
{
    // The shop: buying, selling, upgrades, loadouts, item actions, the Mission screen,
    // the test range, the MIA panel and End campaign, each through the handler its button calls.
    [Collection("Game")]
    public class ShopTests
    {
        private readonly GameFixture _game;

        private static ShopMenu Shop => GameJnG.ShopMenu;

        public ShopTests(GameFixture game)
        {
            _game = game;
        }

        /// <summary>
        /// First throws if the offer has no item with the id. InCargo returns null instead, which
        /// the tests use to check that an item has left the cargo.
        /// </summary>
        private static HeroItem Offer(string id) => GameJnG.ShopOffer.ItemList.First(i => i.Data.Id == id);
        private static HeroItem InCargo(string id) => GameJnG.Cargo.Items.Values.FirstOrDefault(i => i.Data.Id == id);
        /// <summary>
        /// The info panel's buttons are private fields, read by name.
        /// </summary>
        private static Button InfoButton(string name) => Priv.Get<Button>(Shop.PanelInfo, name);

        /// <summary>
        /// A fresh profile (the MIA Restart's reset: default cash and ship, an empty cargo, a new
        /// offer), then the way a HardCore start enters the shop: the menu hides and the loading
        /// screen fades to the stage's shop level.
        /// </summary>
        private void EnterShop(bool mia = false)
        {
            _game.Do(() =>
            {
                // RestartHeroProfiles gives default cash and ship, an empty cargo and a new offer.
                // The Mia flag set here decides whether the shop opens on the MIA screen.
                GameJnG.RestartHeroProfiles();
                GameJnG.Mia = mia;
                GameJnG.MainMenu.SetState(MainMenuStateEnum.Hidden);
                // The loading screen then brings the shop up. The wait allows 900 for it to reach
                // Visible.
                GameJnG.LoadingScreen.Show(null, true);
            });
            _game.Until(() => Shop.State == ShopMenuState.Visible, 900);
        }

        /// <summary>End campaign → Yes: the shop saves and hides to the main menu.</summary>
        private void EndCampaign()
        {
            // The handler gets a null sender. Yes on the dialog that follows saves and returns to
            // the main menu.
            _game.Do(() => Shop.PanelTopButtons.OnButtonEndClick(null));
            _game.Until(() => Shop.YesNoEndCampaign.State == ShopMenuState.Visible, 300);
            _game.Do(() => Priv.Get<Button>(Shop.YesNoEndCampaign, "_buttonYes").Click());
            _game.Until(() => GameJnG.MainMenu.State == MainMenuStateEnum.Visible, 900);
        }

        /// <summary>Selects an item in the offer as a click does; a frame updates the info TV's buttons.</summary>
        private void SelectInShop(HeroItem item)
        {
            // GetSlotIndex finds the item's slot in the shop panel, and ClickToSlot selects it
            // there.
            _game.Do(() => Shop.PanelShop.ClickToSlot(Shop.PanelShop.GetSlotIndex(item)));
            _game.Frames(1);
        }

        /// <summary>Selects an item in the offer and presses the info TV's Buy button.</summary>
        private void Buy(HeroItem item)
        {
            SelectInShop(item);
            _game.Do(() => InfoButton("_buttonBuy").Click());
        }

        private void SelectInCargo(HeroItem item)
        {
            _game.Do(() => Shop.PanelCargo.SelectItem(item));
            _game.Frames(1);
        }

        private void SelectOnShip(HeroItem item)
        {
            // The ship slot to select is found from the item's own slot type.
            _game.Do(() => Shop.BigShipSlotSet.SelectSlotItem(Shop.BigShipSlotSet.SlotArray[(int)item.MySlot.SlotType]));
            _game.Frames(1);
        }

        [Fact]
        public void BuyingTakesTheCashAndTooDearIsRefusedEndCampaignSaves()
        {
            int errors = _game.ErrorLines().Count;
            EnterShop();
            int cash = _game.Get(() => GameJnG.Cash);
            HeroItem vulcan = _game.Get(() => Offer("weapon/vulcan"));
            HeroItem beer = _game.Get(() => Offer("other/beer"));
            HeroItem mega = _game.Get(() => Offer("weapon/mega_cannon"));

            // A double click (or Shift+Select) buys and fits the item into a free slot.
            _game.Do(() => Shop.PanelShop.DoubleClickToSlot(Shop.PanelShop.GetSlotIndex(vulcan)));
            _game.Do(() =>
            {
                // Vulcan at level 0 costs 400. Cash falls by 400, and the item is fitted to the
                // ship and leaves the offer.
                Assert.Equal(cash - 400, GameJnG.Cash);
                Assert.Equal(ItemPlaceEnum.InHeroSlot, vulcan.Place);
                Assert.DoesNotContain(vulcan, GameJnG.ShopOffer.ItemList);
            });

            // The Buy button puts it into the cargo.
            Buy(beer);
            _game.Do(() =>
            {
                // Beer costs 50, so cash is now 450 below the start.
                Assert.Equal(cash - 450, GameJnG.Cash);
                Assert.Equal(ItemPlaceEnum.InCargo, beer.Place);
            });

            // One too dear is refused with "too expensive".
            Buy(mega);
            _game.Do(() =>
            {
                // The refusal leaves the cash and the item's place unchanged and adds the
                // too-expensive cursor message.
                Assert.True(mega.Price > GameJnG.Cash);
                Assert.Equal(cash - 450, GameJnG.Cash);
                Assert.Equal(ItemPlaceEnum.InShop, mega.Place);
                var messages = Priv.Get<List<CursorMessage>>(Shop, "_cursorMessageList");
                Assert.Contains(messages, m => m.Text == TextBundle.GetText("cursor_text_too_expensive"));
            });

            // The save is deleted first, so finding it after EndCampaign shows that End campaign
            // wrote it.
            string save = Path.Combine(_game.UserDir, "save", "save_" + _game.Get(() => Options.SaveGameNumber) + ".jsg");
            if (File.Exists(save))
                File.Delete(save);
            EndCampaign();
            Assert.True(File.Exists(save));
            // Skip(errors) makes a failure list the new error lines themselves.
            Assert.Empty(_game.ErrorLines().Skip(errors));
        }

        [Fact]
        public void UpgradeDowngradeAndSellMoveCashByTheLevelPrices()
        {
            EnterShop();
            int cash = _game.Get(() => GameJnG.Cash);
            HeroItem vulcan = _game.Get(() => Offer("weapon/vulcan"));
            _game.Do(() => Shop.PanelShop.DoubleClickToSlot(Shop.PanelShop.GetSlotIndex(vulcan)));
            float dps = _game.Get(() => Shop.MyHero.GetTotalDPS());

            // Prices per level 400, 700, 1100: an upgrade costs the difference, a downgrade pays it back.
            SelectOnShip(vulcan);
            // Going up to level 1 costs 700 - 400 = 300, so cash is 700 below the start. Total DPS
            // rises by 10.
            _game.Do(() => InfoButton("_buttonUpgrade").Click());
            _game.Do(() =>
            {
                Assert.Equal(1, vulcan.Level);
                Assert.Equal(cash - 700, GameJnG.Cash);
                Assert.Equal(dps + 10, Shop.MyHero.GetTotalDPS());
            });
            // A frame between clicks refreshes the info panel's buttons for the item's new level.
            _game.Frames(1);
            _game.Do(() => InfoButton("_buttonDowngrade").Click());
            _game.Do(() =>
            {
                Assert.Equal(0, vulcan.Level);
                // The downgrade pays the 300 back, so cash is again 400 below the start.
                Assert.Equal(cash - 400, GameJnG.Cash);
            });

            // Selling pays the price of the item's level and puts it back into the offer at level 0.
            _game.Frames(1);
            _game.Do(() => InfoButton("_buttonUpgrade").Click());
            _game.Frames(1);
            // Upgraded to level 1 again, cash is 700 below the start. The sale pays 700, the level
            // 1 price, so cash ends where it began.
            _game.Do(() => InfoButton("_buttonSell").Click());
            _game.Do(() =>
            {
                Assert.Equal(cash, GameJnG.Cash);
                Assert.Equal(ItemPlaceEnum.InShop, vulcan.Place);
                Assert.Equal(0, vulcan.Level);
                Assert.Contains(vulcan, GameJnG.ShopOffer.ItemList);
            });
            EndCampaign();
        }

        [Fact]
        public void ApplyingALoadoutReequipsTheShip()
        {
            EnterShop();
            HeroItem loadout = _game.Get(() => Offer("other/loadout"));
            Buy(loadout);
            // This is the loadout worn before the bought one is applied. Applying it later puts
            // the fitted items back.
            HeroItem worn = _game.Get(() => Shop.MyHero.CurrentLoadoutItem);

            // The bought loadout is empty: applying it moves the fitted items to the cargo.
            SelectInCargo(loadout);
            _game.Do(() => InfoButton("_buttonAction").Click());
            _game.Do(() =>
            {
                Assert.Same(loadout, Shop.MyHero.CurrentLoadoutItem);
                // The new loadout is empty, so the front gun slot is empty. The start weapon and
                // the loadout worn before both go to the cargo.
                Assert.Null(Shop.MyHero.MyShip.GetSlot(HeroSlotEnum.front_gun).Item);
                Assert.NotNull(InCargo("weapon/start"));
                Assert.Equal(ItemPlaceEnum.InCargo, worn.Place);
            });

            // The loadout worn before puts them back.
            SelectInCargo(worn);
            _game.Do(() => InfoButton("_buttonAction").Click());
            _game.Do(() =>
            {
                // Item?.Data.Id gives null rather than throwing when the slot is still empty, so
                // the assertion fails with a plain mismatch.
                Assert.Equal("weapon/start", Shop.MyHero.MyShip.GetSlot(HeroSlotEnum.front_gun).Item?.Data.Id);
                Assert.Null(InCargo("weapon/start"));
            });
            EndCampaign();
        }

        [Fact]
        public void SortingTheCargoGroupsItemsByTypeEachOnANewRow()
        {
            EnterShop();
            foreach (string id in new[] { "other/beer", "other/crate", "weapon/vulcan" })
                Buy(_game.Get(() => Offer(id)));
            // Ctrl+S and the Sort button both call the cargo panel's Sort.
            _game.Do(() => typeof(PanelCargo).GetMethod("Sort", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Shop.PanelCargo, null));
            _game.Do(() =>
            {
                // After sorting, the weapon sits at index 0, and the two items of the other type
                // follow the weapon's row at 3 and 4.
                Assert.Equal(0, InCargo("weapon/vulcan").CargoIndex);
                Assert.Equal(3, InCargo("other/beer").CargoIndex);
                Assert.Equal(4, InCargo("other/crate").CargoIndex);
            });
            EndCampaign();
        }

        [Fact]
        public void ItemActionsDrinkUnpackAndViewOnlyWithTheItemTheyNeed()
        {
            EnterShop();
            foreach (string id in new[] { "other/beer", "other/crate", "other/star_map" })
                Buy(_game.Get(() => Offer(id)));

            SelectInCargo(_game.Get(() => InCargo("other/beer")));
            _game.Do(() => InfoButton("_buttonAction").Click());
            _game.Do(() =>
            {
                Assert.Null(InCargo("other/beer"));
                // Drinking the beer removes it and turns on the drunken effect. Unpacking the
                // crate removes it and leaves a vulcan in the cargo.
                Assert.True(GameJnG.IsDrunkenEffectEnabled);
            });

            SelectInCargo(_game.Get(() => InCargo("other/crate")));
            _game.Do(() => InfoButton("_buttonAction").Click());
            _game.Do(() =>
            {
                Assert.Null(InCargo("other/crate"));
                Assert.NotNull(InCargo("weapon/vulcan"));
            });

            // The star map's view needs the magnifier in the cargo.
            HeroItem map = _game.Get(() => InCargo("other/star_map"));
            SelectInCargo(map);
            _game.Do(() => InfoButton("_buttonAction").Click());
            _game.Do(() =>
            {
                // Without the magnifier, the action is disabled and no item view opens.
                Assert.True(map.IsShopActionDisabled);
                Assert.Equal(ItemViewStateEnum.Hidden, Shop.ItemView.State);
            });
            Buy(_game.Get(() => Offer("other/magnifier")));
            SelectInCargo(map);
            _game.Do(() => InfoButton("_buttonAction").Click());
            _game.Do(() =>
            {
                Assert.False(map.IsShopActionDisabled);
                Assert.NotEqual(ItemViewStateEnum.Hidden, Shop.ItemView.State);
                // With the magnifier bought, the view opens on the star_map_view part. The test
                // waits for it to be Visible and hides it again before End campaign.
                Assert.Equal("star_map_view", Shop.ItemView.MyObject.PartData.Id);
            });
            _game.Until(() => Shop.ItemView.State == ItemViewStateEnum.Visible, 300);
            _game.Do(() => Shop.ItemView.Hide());
            _game.Until(() => Shop.ItemView.State == ItemViewStateEnum.Hidden, 300);
            EndCampaign();
        }

        [Fact]
        public void StartLevelOnTheMissionScreenLoadsTheChosenLevel()
        {
            EnterShop();
            _game.Do(() => Shop.PanelTopButtons.OnButtonMissionClick(null));
            _game.Until(() => Shop.ScreenMission.State == ShopMenuState.Visible, 300);
            // The first level of the campaign's first stage.
            LevelData level = _game.Get(() => GameJnG.Campaign.StageDataList[0].LevelDataList[0]);
            _game.Do(() => Shop.ScreenMission.SetCursorLevelData(level));
            _game.Do(() => InfoButton("_buttonStartLevel").Click());
            // Waits until the shop is off and the loading screen is Hidden. The running level's
            // LevelData must be the very object that was chosen.
            _game.Until(() => !GameCore.IsShopMenuEnabled && GameJnG.LoadingScreen.State == MissionScreenStateEnum.Hidden, 900);
            Assert.Same(level, _game.Get(() => GameCore.GameLevel.LevelData));

            // The shop is no longer shown, so the test returns to the main menu through the
            // loading screen instead of EndCampaign.
            _game.Do(() => GameJnG.LoadingScreen.ShowToMainMenu());
            _game.Until(() => GameJnG.MainMenu.State == MainMenuStateEnum.Visible, 900);
        }

        [Fact]
        public void TestRangeFliesTheShipInTheShopLevelAndEscComesBack()
        {
            EnterShop();
            string shopLevel = _game.Get(() => GameCore.GameLevel.FileName);
            _game.Do(() => Shop.ButtonTestRange.Click());
            _game.Until(() => Shop.State == ShopMenuState.Hidden, 600);
            _game.Frames(5);
            _game.Do(() =>
            {
                Assert.True(GameJnG.IsTestRangeEnabled);
                // The test range runs in the shop's own level file, and the hero's object belongs
                // to the current game level.
                Assert.Equal(shopLevel, GameCore.GameLevel.FileName);
                Assert.Same(GameCore.GameLevel, Shop.MyHero.MyObject.MyLevel);
            });

            // Esc on the test range calls ShowFromLevel.
            _game.Do(() => Shop.ShowFromLevel());
            _game.Until(() => Shop.State == ShopMenuState.Visible, 600);
            Assert.False(_game.Get(() => GameJnG.IsTestRangeEnabled));
            EndCampaign();
        }

        [Fact]
        public void MiaRestartWipesTheProfileAndShowsTheShop()
        {
            EnterShop(mia: true);
            _game.Do(() =>
            {
                // Mia true opens the MIA screen. Cash is set to 1 so the reset to the mode's
                // default cash can be seen.
                Assert.Equal(ShopScreenEnum.Mia, Shop.CurrentScreen);
                GameJnG.Cash = 1;
                Shop.PanelMia.DoOnButtonRestartClick(null);
            });
            // Restart asks before acting. Yes clears Mia, sets the mode's default cash and stage
            // 0, and shows the shop screen.
            _game.Until(() => Shop.YesNoResetHeroProfiles.State == ShopMenuState.Visible, 300);
            _game.Do(() => Priv.Get<Button>(Shop.YesNoResetHeroProfiles, "_buttonYes").Click());
            _game.Do(() =>
            {
                Assert.False(GameJnG.Mia);
                Assert.Equal(SaveGame.GetDefaultCash(GameJnG.GameMode), GameJnG.Cash);
                Assert.Equal(0, GameJnG.StageNumber);
                Assert.Equal(ShopScreenEnum.Shop, Shop.CurrentScreen);
            });
            EndCampaign();
        }
    }
}
