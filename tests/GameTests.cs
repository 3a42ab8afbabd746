/*
 * Checks the game screen end to end through Session, which starts the host fresh for each test,
 * drives it with text commands such as clicks and frame counts, and returns what it printed. Each
 * test first walks from the menu into the game with StartGame. It then sets inventory amounts
 * directly and reads the scene back through Engine.sceneObjects. The timings assume fifty frames a
 * second: six thousand frames make the two-minute ad interval, and fifty frames take one second
 * off the countdown.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The jobs of the game screen's panels, saves and ads.</summary>
public class GameTests
{
    /// <summary>
    /// Rows are looked up anew on each call, so a row that a crafting refresh adds or removes shows
    /// at once; ItemOf and ButtonOf read a row's Item text and Button child.
    /// </summary>
    static GameObject[] Rows() => Engine.sceneObjects.Where(o => o.name == "Crafting-Item(Clone)").ToArray();
    static string ItemOf(GameObject row) => row.transform.Find("Item").GetComponent<Text>().text;
    static Button ButtonOf(GameObject row) => row.transform.Find("Button").GetComponent<Button>();
    static string NameIn(string slot) => Session.Find(slot).transform.Find("Name").GetComponent<Text>().text;

    [Fact]
    public void GameScreenShowsTheHeldItemsTheRecipesAndAnAd()
    {
        using Session session = new Session();
        // StartGame returns everything printed on the way in, so the interstitial shown on
        // entering the game can be checked here.
        string printed = session.StartGame();

        Assert.Equal("game", Engine.sceneName);
        // At the start the only item held is the stone pickaxe, shown in the first slot, so the
        // second slot's name is empty.
        Assert.Equal("Stone Pk", NameIn("1"));
        Assert.Equal(string.Empty, NameIn("2"));
        Assert.Equal(35, Inventory.invSlots.Length);
        // Slots are named by their 1-based position, which is how the click commands below address
        // them.
        Assert.Equal(Enumerable.Range(1, 35).Select(i => i.ToString()), Inventory.invSlots.Select(slot => slot.name));
        // The seventh slot holds nothing, so its image uses the shared empty icon.
        Assert.Equal(Block.nothingIcon, Inventory.invSlots[6].transform.Find("Image").GetComponent<Image>().sprite);
        // Only the persistent recipes show, none of them affordable.
        Assert.Equal(new[] { "Stone Pk", "Copper Pk", "Iron Pk", "Diamond Pk", "Glass" }, Rows().Select(ItemOf));
        // Only the pickaxe is held, so every recipe button stays disabled.
        Assert.All(Rows(), row => Assert.False(ButtonOf(row).interactable));
        Assert.Contains("[ads] interstitial shown", printed);
    }

    [Fact]
    public void HotbarAndGridSlotsBringTheirItemToTheFront()
    {
        using Session session = new Session();
        session.StartGame();
        // Amounts set directly are appended to the order after the pickaxe: Stone Pk, Dirt, Stone,
        // Sand, Glass, Oak Log, Oak Wood, Coal.
        foreach (Block block in new[] { Block.DIRT, Block.STONE, Block.SAND, Block.GLASS, Block.OAK_LOG, Block.OAK_WOOD, Block.ORE_COAL })
        {
            Inventory.SetAmount(block, 3);
        }

        // Slot 3 holds the third entry, Stone, which moves to the front and so shows in slot 1.
        session.Run("click 3");
        Assert.Equal(Block.STONE, Inventory.order[0]);
        Assert.Equal("Stone", NameIn("1"));

        // With Stone first, the order is Stone, Stone Pk, Dirt, Sand, Glass, Oak Log, Oak Wood,
        // Coal, so grid slot 8 holds Coal.
        session.Run("click Inventory", "click 8");
        Assert.Equal(Block.ORE_COAL, Inventory.order[0]);
        Assert.Equal("Coal", NameIn("1"));
        Assert.Equal("3", Session.Find("1").transform.Find("Amount").GetComponent<Text>().text);
    }

    [Fact]
    public void FullInventoryTabsSwitchAndDisableTheChosenOne()
    {
        using Session session = new Session();
        session.StartGame();
        GameObject full = Session.Find("FullInventory"), items = Session.Find("InventoryItems"), crafting = Session.Find("InventoryCrafting"), rewards = Session.Find("InventoryRewards");

        session.Run("click Inventory");
        Assert.True(full.activeSelf && Controls.fullInvOpen);
        session.Run("click Crafting");
        // Each tab shows only its own panel and disables only its own button.
        Assert.Equal(new[] { false, true, false }, new[] { items.activeSelf, crafting.activeSelf, rewards.activeSelf });
        Assert.Equal(new[] { true, false, true }, new[] { "Items", "Crafting", "Rewards" }.Select(name => Session.Find(name).GetComponent<Button>().interactable));
        session.Run("click Rewards");
        Assert.Equal(new[] { false, false, true }, new[] { items.activeSelf, crafting.activeSelf, rewards.activeSelf });
        Assert.False(Session.Find("Rewards").GetComponent<Button>().interactable);
        session.Run("click Items");
        Assert.Equal(new[] { true, false, false }, new[] { items.activeSelf, crafting.activeSelf, rewards.activeSelf });
        session.Run("click Close");
        Assert.False(full.activeSelf || Controls.fullInvOpen);
        // Inventory toggles: the first click opens the panel and the second closes it.
        session.Run("click Inventory", "click Inventory");
        Assert.False(full.activeSelf);
    }

    [Fact]
    public void CraftingTakesTheIngredientsAndGivesTheResult()
    {
        using Session session = new Session();
        session.StartGame();
        Inventory.SetAmount(Block.OAK_LOG, 1);
        session.Run("click Inventory", "click Crafting");

        // Single fails if the wood row is missing or appears twice.
        GameObject wood = Rows().Single(row => ItemOf(row) == "4 Oak Wood");
        Assert.True(ButtonOf(wood).interactable);
        Assert.Equal("Costs: 1 Oak Log", wood.transform.Find("Cost").GetComponent<Text>().text);
        Color[] colours = Rows().Select(row => row.GetComponent<Image>().color).ToArray();
        // Each pair of neighbouring rows is compared, from the second row on, so no two adjacent
        // rows share a colour.
        Assert.All(Enumerable.Range(1, colours.Length - 1), i => Assert.NotEqual(colours[i - 1], colours[i]));

        session.Run("click Button");
        Assert.Equal(4, Inventory.GetAmount(Block.OAK_WOOD));
        Assert.Equal(0, Inventory.GetAmount(Block.OAK_LOG));
        // A recipe outside the persistent set drops from the list once it can't be paid, while the
        // pickaxe rows stay in place with their buttons disabled.
        Assert.DoesNotContain(Rows(), row => ItemOf(row) == "4 Oak Wood");

        // The generic wood is paid with any wood: four oak and six birch.
        Inventory.SetAmount(Block.BIRCH_WOOD, 6);
        Inventory.SetAmount(Block.STONE, 15);
        GameObject pickaxe = Rows().Single(row => ItemOf(row) == "Stone Pk");
        Assert.True(ButtonOf(pickaxe).interactable);
        // k is the pickaxe row's 1-based position among the enabled rows, which is how the
        // numbered click chooses a button.
        int k = Array.IndexOf(Rows().Where(row => ButtonOf(row).interactable).ToArray(), pickaxe) + 1;
        Assert.Contains("[ads] video ad shown", session.Run("click Button " + k));
        Assert.Equal(2, Inventory.GetAmount(Block.PICK_STONE));
        // A zero sum shows that the recipe took all ten pieces of wood, four oak and six birch,
        // plus all fifteen stone.
        Assert.Equal(0, Inventory.GetAmount(Block.OAK_WOOD) + Inventory.GetAmount(Block.BIRCH_WOOD) + Inventory.GetAmount(Block.STONE));
        Assert.False(ButtonOf(pickaxe).interactable);

        // Nor need the first kind of wood be held at all.
        Inventory.SetAmount(Block.PINE_WOOD, 10);
        Inventory.SetAmount(Block.STONE, 15);
        // The position is worked out again because the set of enabled rows has changed.
        session.Run("click Button " + (Array.IndexOf(Rows().Where(row => ButtonOf(row).interactable).ToArray(), pickaxe) + 1));
        Assert.Equal(3, Inventory.GetAmount(Block.PICK_STONE));
        Assert.Equal(0, Inventory.GetAmount(Block.PINE_WOOD) + Inventory.GetAmount(Block.STONE));
    }

    [Fact]
    public void ClaimingARewardShowsAVideoAndGivesADiamond()
    {
        using Session session = new Session();
        session.StartGame();
        // Claim is reached through the inventory's Rewards tab, and the reward comes with a video
        // ad.
        Assert.Contains("[ads] video ad shown", session.Run("click Inventory", "click Rewards", "click Claim"));
        Assert.Equal(1, Inventory.GetAmount(Block.ORE_DIAMOND));
        // The diamond is appended after the pickaxe, which keeps first place.
        Assert.Equal(Block.ORE_DIAMOND, Inventory.order[1]);

        // With nothing else held, the diamond comes first.
        Inventory.SetAmount(Block.PICK_STONE, 0);
        // An amount set to zero drops that block from the order, so after the next claim the
        // diamond is the only entry.
        Inventory.SetAmount(Block.ORE_DIAMOND, 0);
        session.Run("click Claim");
        Assert.Equal(new[] { Block.ORE_DIAMOND }, Inventory.order);
        Assert.Equal("Diamond", NameIn("1"));
    }

    [Fact]
    public void SaveButtonAutosaveAndPauseSaveTheWorld()
    {
        string timer;
        using (Session session = new Session())
        {
            session.StartGame();
            // data.dat holds the ad-removal countdown as a float, stored in the same folder as the
            // world file.
            timer = Path.Combine(session.data, "worlds/classic/data.dat");
            // Each file is deleted before an action, so if it exists afterwards, that action wrote
            // it.
            File.Delete(session.worldFile);
            session.Run("click Save");
            Assert.True(File.Exists(session.worldFile));

            File.Delete(session.worldFile);
            // The autosave hasn't come after 2200 more frames but has come within the next 100.
            session.Run("frames 2200");
            Assert.False(File.Exists(session.worldFile));
            session.Run("frames 100");
            Assert.True(File.Exists(session.worldFile));

            File.Delete(session.worldFile);
            File.Delete(timer);
            // Pausing the game writes both the world and the countdown.
            session.Run("pause");
            Assert.True(File.Exists(session.worldFile));
            Assert.True(File.Exists(timer));

            // A save asked for while another writes is refused at once.
            int start = session.printed.Length;
            Assert.True(MainMenu.SaveGame());
            // Waits until the save thread has begun, so the second call meets a save in progress.
            SpinWait.SpinUntil(() => session.printed.IndexOf("Saving Game", start) >= 0);
            Assert.False(MainMenu.SaveGame());
            // An empty Run only waits for the running save to finish.
            session.Run();

            // A save that fails, its temp file's name taken by a folder, refuses no later one.
            string temp = Path.Combine(session.data, "worlds/classic/tempFile.dat");
            // A folder with the temp file's name makes the save's write fail.
            Directory.CreateDirectory(temp);
            Assert.DoesNotContain("Game Saved", session.Run("click Save"));
            Directory.Delete(temp);
            Assert.Contains("Game Saved", session.Run("click Save"));
        }

        // Pausing the menu writes the ad timer alone.
        using (Session session = new Session())
        {
            // This session stays on the menu, so the countdown file is the only thing written; its
            // folder is created first so the write has a place to go.
            timer = Path.Combine(session.data, "worlds/classic/data.dat");
            Directory.CreateDirectory(Path.GetDirectoryName(timer));
            session.Run("frames 50", "pause");
            // Fifty frames take one second off, so the countdown goes from 5400 to 5399, checked
            // to two decimal places.
            Assert.Equal(5399f, BitConverter.ToSingle(File.ReadAllBytes(timer)), 2);
            Assert.False(File.Exists(session.worldFile));
        }
    }

    [Fact]
    public void AnAdEveryTwoMinutesUntilNinetyMinutesArePlayed()
    {
        using Session session = new Session();
        session.StartGame();
        // Counting from the ad shown on entering, 5995 frames fall just short of the 6000 that
        // make two minutes, and ten more cross that mark.
        Assert.DoesNotContain("[ads] interstitial shown", session.Run("frames 5995"));
        Assert.Contains("[ads] interstitial shown", session.Run("frames 10"));

        // A negative countdown means ninety minutes have been played.
        MainMenu.timeBeforeAdRemoval = -1f;
        string printed = session.Run("frames 6005");
        Assert.DoesNotContain("[ads] interstitial shown", printed);
        // Past that point the message is printed and no further ad is shown.
        Assert.Contains("Ads disabled; player played enough", printed);
    }
}
