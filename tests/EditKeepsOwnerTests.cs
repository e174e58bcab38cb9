/*
 * Exercises the plug-in the way the host does after Load: it moves pieces through the editing-mode
 * method and runs the fixcreator console command, then reads builders back from pieces and their
 * records. Move relies on Instantiate keeping the position, so the copy is found beside its
 * original. Piece keeps every piece ever woken in one static list, so each test works at a spot
 * 1000 units from every other. The local player, id 1 from Load, is shared, so tests that clear it
 * put it back in a finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using ValheimPlus;
using Xunit;

// One class, so that no two tests run at once over the game's static state. Each test builds its
// pieces at a spot of its own, far from the others.
public class EditKeepsOwnerTests
{
    /// <summary>
    /// Grows by 1000 on each NewSpot call, so the first spot is x=1000 and the next x=2000, far
    /// beyond the 50m the command can reach.
    /// </summary>
    private static float s_lastX;

    /// <summary>
    /// Runs once, before the first test, so the plug-in is patched and fixcreator is registered
    /// only once.
    /// </summary>
    static EditKeepsOwnerTests() => Program.Load();

    private static Vector3 NewSpot() => new Vector3(s_lastX += 1000f, 0, 0);

    // Moves the piece in the editing mode and returns the copy, the newest piece at its place.
    private static Piece Move(Piece original)
    {
        AEM.HitPiece = original;
        AEM.listenToHotKeysAndDoWork();
        var found = new List<Piece>();
        // The original and its copy share a position, so a 0.1 radius finds just these two, in the
        // order they woke; the copy comes last.
        Piece.GetAllPiecesInRadius(original.transform.position, 0.1f, found);
        Assert.Equal(2, found.Count);
        return found.Last();
    }

    // Runs fixcreator as registered on load, with the player at the spot, and returns what it printed.
    private static string FixCreator(Vector3 spot, params string[] args)
    {
        // Puts the player at the spot where the test built its pieces.
        Player.m_localPlayer.transform.position = spot;
        // The stub console prints to standard output, so that is captured here and restored even
        // if Run throws. Trim drops the final newline.
        var output = new StringWriter();
        var standardOutput = System.Console.Out;
        System.Console.SetOut(output);
        try { CommandManager.Instance.Commands["fixcreator"].Run(args); }
        finally { System.Console.SetOut(standardOutput); }
        return output.ToString().Trim();
    }

    [Fact]
    public void LoadPatchesEditingModeAndRegistersFixCreator()
    {
        var patches = Harmony.GetPatchInfo(typeof(AEM).GetMethod(nameof(AEM.listenToHotKeysAndDoWork)));
        // The patch must be a transpiler from EditKeepsOwner on the editing-mode method, not
        // merely any patch.
        Assert.Contains(patches.Transpilers, p => p.PatchMethod.DeclaringType == typeof(EditKeepsOwner));
        Assert.True(CommandManager.Instance.Commands.ContainsKey("fixcreator"));
    }

    [Fact]
    public void MovedPieceKeepsBuilder()
    {
        var original = Program.Build("piece_chest", NewSpot(), 42, true);
        var record = original.GetComponent<ZNetView>().GetZDO();
        record.Set(ZDOVars.s_creatorIndex, 7, false);
        record.Set(ZDOVars.s_creatorName, "Other");

        var copy = Move(original);

        // The copy starts with a new, empty record, so each value read here must have been written
        // after the copy was made.
        var zdo = copy.GetComponent<ZNetView>().GetZDO();
        Assert.Equal("piece_chest(Clone)", copy.gameObject.name);
        // Piece.Awake read 0 from the copy's empty record, so 42 here means the piece's own field
        // was also set.
        Assert.Equal(42L, copy.GetCreator());
        Assert.Equal(42L, zdo.GetLong(ZDOVars.s_creator, 0L));
        Assert.Equal(7, zdo.GetInt(ZDOVars.s_creatorIndex, 0));
        Assert.Equal("Other", zdo.GetString(ZDOVars.s_creatorName, null));
    }

    [Fact]
    public void MoveCopiesLongIndexAndSkipsEmptyName()
    {
        var original = Program.Build("piece_chest", NewSpot(), 42, true);
        var record = original.GetComponent<ZNetView>().GetZDO();
        // The index is stored as a long, not an int.
        record.Set(ZDOVars.s_creatorIndex, 7L);
        record.Set(ZDOVars.s_creatorName, "");

        var zdo = Move(original).GetComponent<ZNetView>().GetZDO();

        // The copy has the long under this key and no int: -1 is the default, returned when no int
        // is present.
        Assert.Equal(7L, zdo.GetLong(ZDOVars.s_creatorIndex, 0L));
        Assert.Equal(-1, zdo.GetInt(ZDOVars.s_creatorIndex, -1));
        Assert.Null(zdo.GetString(ZDOVars.s_creatorName, null));
    }

    [Fact]
    public void MoveOfBuilderlessPieceGivesCopyToLocalPlayerIfAny()
    {
        // A piece with builder 0 gives a copy owned by the local player, id 1.
        var copy = Move(Program.Build("piece_chest", NewSpot(), 0, true));
        Assert.Equal(1L, copy.GetCreator());
        Assert.Equal(1L, copy.GetComponent<ZNetView>().GetZDO().GetLong(ZDOVars.s_creator, 0L));

        var player = Player.m_localPlayer;
        Player.m_localPlayer = null;
        // With no local player, the copy keeps builder 0.
        try { Assert.Equal(0L, Move(Program.Build("piece_chest", NewSpot(), 0, true)).GetCreator()); }
        finally { Player.m_localPlayer = player; }
    }

    [Fact]
    public void FixCreatorGivesBuilderlessBuildableContainersOnly()
    {
        var spot = NewSpot();
        var chest = Program.Build("piece_chest", spot, 0, true);
        // Load's hammer table lists only piece_chest, and the message counts this chest as
        // world/dungeon.
        var worldChest = Program.Build("dungeon_chest", spot, 0, true);
        var otherChest = Program.Build("piece_chest", spot, 7, true);
        var notContainer = Program.Build("piece_chest", spot, 0, false);

        Assert.Equal("fixcreator: gave 1 container(s) within 10m a builder; "
            + "left 1 world/dungeon container(s) alone.", FixCreator(spot));
        Assert.Equal(1L, chest.GetCreator());
        Assert.Equal(0L, worldChest.GetCreator());
        Assert.Equal(7L, otherChest.GetCreator());
        // This piece has no Container, so it is neither given a builder nor counted.
        Assert.Equal(0L, notContainer.GetCreator());
    }

    [Fact]
    public void FixCreatorRules()
    {
        var spot = NewSpot();
        var far = Program.Build("piece_chest", new Vector3(spot.x + 45, 0, 0), 0, true);
        // The argument 200 is reported as 50m, so the reach is capped there; the piece 45 units
        // away is then found.
        Assert.StartsWith("fixcreator: gave 1 container(s) within 50m", FixCreator(spot, "200"));
        Assert.Equal(1L, far.GetCreator());

        Assert.Equal("piece_chest", EditKeepsOwner.PrefabName("piece_chest (Clone)"));

        var chest = Program.Build("piece_chest", spot, 0, true);
        var player = Player.m_localPlayer;
        Player.m_localPlayer = null;
        // Runs without capturing output, with no local player; the chest at the spot keeps builder
        // 0.
        try { CommandManager.Instance.Commands["fixcreator"].Run(new string[0]); }
        finally { Player.m_localPlayer = player; }
        Assert.Equal(0L, chest.GetCreator());
    }
}
