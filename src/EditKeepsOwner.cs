/*
 * Keeps the builder of a piece that ValheimPlus editing mode moves. Awake looks up the V+ method
 * and its static HitPiece field, patches that method so AfterCopy runs after each
 * GameObject-returning Instantiate call, and registers a console command. AfterCopy reads the
 * original piece from HitPiece and copies its creator ZDO values and Piece creator fields onto the
 * copy. If the original has no builder, the copy goes to the local player instead. The fixcreator
 * command gives nearby builderless containers to the local player, but only when their prefab
 * names appear in a build table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using Splatform;
using UnityEngine;

/// <summary>
/// As a hard dependency, ValheimPlus must be present and loads before this plugin, so the AEM type
/// can be found in Awake.
/// </summary>
[BepInPlugin("six.editkeepsowner", "Edit Keeps Owner", "1.0.0")]
[BepInDependency(Jotunn.Main.ModGuid)]
[BepInDependency("org.bepinex.plugins.valheim_plus", BepInDependency.DependencyFlags.HardDependency)]
[NetworkCompatibility(CompatibilityLevel.NotEnforced, VersionStrictness.None)]
public class EditKeepsOwner : BaseUnityPlugin
{
    internal static ManualLogSource Log;

    // Instance fields of Valheim's Piece (any visibility) that hold creator data,
    // leaving out the percentage ones.
    private static readonly FieldInfo[] CreatorFields = typeof(Piece)
        .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .Where(f => f.Name.IndexOf("creator", StringComparison.OrdinalIgnoreCase) >= 0
            && f.Name.IndexOf("Percent", StringComparison.OrdinalIgnoreCase) < 0)
        .ToArray();

    /// <summary>
    /// Static field of AEM, read with GetValue(null); it stays null when Awake cannot find it, and
    /// the patch is then not applied.
    /// </summary>
    private static FieldInfo HitPieceField;

    private void Awake()
    {
        Log = Logger;

        // TypeByName returns null when the type is absent, which makes both later lookups null and
        // sends Awake to the error branch.
        Type aem = AccessTools.TypeByName("ValheimPlus.AEM");
        var target = aem == null ? null : AccessTools.Method(aem, "listenToHotKeysAndDoWork");
        HitPieceField = aem == null ? null : AccessTools.Field(aem, "HitPiece");
        if (target == null || HitPieceField == null)
        {
            Log.LogError("V+ editing mode not found (ValheimPlus.AEM.listenToHotKeysAndDoWork / "
                + "HitPiece). Patch not applied.");
        }
        else
        {
            new Harmony("six.editkeepsowner").Patch(target,
                transpiler: new HarmonyMethod(typeof(EditKeepsOwner), nameof(Transpiler)));
        }

        // The logged list shows which Piece fields AfterCopy will copy; if it is empty, only the
        // ZDO values are carried over.
        Log.LogInfo("Creator fields on Piece: "
            + string.Join(", ", CreatorFields.Select(f => f.Name)));
        CommandManager.Instance.AddConsoleCommand(new FixCreatorCommand());
    }

    // Piece-name token of an instance: Unity appends "(Clone)".
    public static string PrefabName(string name)
    {
        // Cuts at the first "(", so "piece_chest_wood(Clone)" becomes "piece_chest_wood"; a name
        // without "(" is only trimmed.
        int paren = name.IndexOf("(");
        return (paren < 0 ? name : name.Substring(0, paren)).Trim();
    }

    // V+ editing mode copies the edited piece with an Instantiate call that returns a GameObject.
    // A call to AfterCopy is inserted right after it, so the copy keeps the original's builder.
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        var afterCopy = AccessTools.Method(typeof(EditKeepsOwner), nameof(AfterCopy));
        var code = new List<CodeInstruction>();
        int patched = 0;
        foreach (var instruction in instructions)
        {
            code.Add(instruction);
            // Only calls whose target is named Instantiate and returns GameObject match; other
            // Instantiate overloads are left alone.
            if ((instruction.opcode == OpCodes.Call || instruction.opcode == OpCodes.Callvirt)
                && instruction.operand is MethodInfo m
                && m.Name == "Instantiate" && m.ReturnType == typeof(GameObject))
            {
                // AfterCopy takes the GameObject left on the stack and returns it, so the stack is
                // the same for the instruction that follows.
                code.Add(new CodeInstruction(OpCodes.Call, afterCopy));
                patched++;
            }
        }
        // With zero matches the method is unchanged; with several, every site calls AfterCopy, and
        // each reads the same HitPiece.
        if (patched == 1) Log.LogInfo("Patched V+ editing mode: moved pieces keep their builder.");
        else Log.LogWarning($"Expected 1 copy site in V+ editing mode, found {patched}. V+ may have changed.");
        return code;
    }

    public static GameObject AfterCopy(GameObject copy)
    {
        try
        {
            var newPiece = copy ? copy.GetComponent<Piece>() : null;
            var newView = copy ? copy.GetComponent<ZNetView>() : null;
            // Without a valid view there is no ZDO to write, so the copy is returned untouched.
            if (!newPiece || !newView || !newView.IsValid()) return copy;

            // Claim ownership of the copy before writing its creator data.
            if (!newView.IsOwner()) newView.ClaimOwnership();

            // HitPiece still holds the edited original at this point; if it is null or not a
            // Piece, the else branch runs.
            var oldPiece = HitPieceField.GetValue(null) as Piece;
            var oldView = oldPiece ? oldPiece.GetComponent<ZNetView>() : null;
            // A creator of 0 means the original has no builder.
            if (oldPiece && oldPiece.GetCreator() != 0L && oldView && oldView.IsValid())
            {
                // Copy the builder from the original's ZDO and fields.
                CopyCreatorData(oldView.GetZDO(), newView.GetZDO());
                // The reflected Piece fields are copied after the ZDO, so the copy's component and
                // its network data agree.
                foreach (var field in CreatorFields) field.SetValue(newPiece, field.GetValue(oldPiece));
                Log.LogInfo($"Kept builder {newPiece.GetCreator()} on moved {PrefabName(copy.name)}.");
            }
            else if (GiveLocalCreator(newPiece))
            {
                Log.LogInfo($"Original had no builder; gave moved {PrefabName(copy.name)} to you.");
            }
        }
        catch (Exception ex) { Log.LogWarning($"Could not keep builder on moved piece: {ex}"); }
        // Returning the copy on every path, including after a caught exception, keeps the value
        // the patched V+ code expects.
        return copy;
    }

    private static void CopyCreatorData(ZDO from, ZDO to)
    {
        to.Set(ZDOVars.s_creator, from.GetLong(ZDOVars.s_creator, 0L));
        // int.MinValue marks a missing int entry; only then is a long-typed index tried.
        int intIndex = from.GetInt(ZDOVars.s_creatorIndex, int.MinValue);
        if (intIndex != int.MinValue)
        {
            to.Set(ZDOVars.s_creatorIndex, intIndex, false);
        }
        else
        {
            // Fall back to an index stored as a long.
            long longIndex = from.GetLong(ZDOVars.s_creatorIndex, long.MinValue);
            if (longIndex != long.MinValue) to.Set(ZDOVars.s_creatorIndex, longIndex);
        }
        // A missing or empty name leaves the copy's own name value unchanged.
        string name = from.GetString(ZDOVars.s_creatorName, null);
        if (!string.IsNullOrEmpty(name)) to.Set(ZDOVars.s_creatorName, name);
    }

    public static bool GiveLocalCreator(Piece piece)
    {
        var me = Player.m_localPlayer;
        if (!me) return false;
        // Writes both the player ID and the platform user ID through Piece.SetCreator.
        piece.SetCreator(me.GetPlayerID(), PlatformManager.DistributionPlatform.LocalUser.PlatformUserID);
        return true;
    }
}

// Console command: give containers near you that have NO builder to your id.
public class FixCreatorCommand : ConsoleCommand
{
    public override string Name => "fixcreator";
    public override string Help => "fixcreator [radius=10] - give containers near you that have no builder to you";
    public override bool IsCheat => true;
    public override void Run(string[] args)
    {
        var me = Player.m_localPlayer;
        if (!me) return;
        float radius = 10f;
        // An unparsable argument keeps 10; the clamp then turns "75" into 50 and "0.5" into 1.
        if (args.Length > 0
            && float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float parsed))
            radius = parsed;
        radius = Mathf.Clamp(radius, 1f, 50f);

        // Piece names that belong to a build table (player-buildable). A builderless container
        // whose name is not among them comes from world or dungeon generation.
        var catalog = new HashSet<string>();
        // The catalog is rebuilt on each run from every item that carries a build table.
        foreach (var item in ObjectDB.instance.m_items)
        {
            var table = item ? item.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces : null;
            if (table == null) continue;
            foreach (var piece in table.m_pieces.Where(p => p))
                catalog.Add(piece.name);
        }

        var pieces = new List<Piece>();
        Piece.GetAllPiecesInRadius(me.transform.position, radius, pieces);
        int given = 0, skippedPlaced = 0;
        foreach (var p in pieces)
        {
            // Skips pieces that already have a builder or have no Container on themselves or their
            // children.
            if (!p || p.GetCreator() != 0L || !p.GetComponentInChildren<Container>()) continue;
            if (!catalog.Contains(EditKeepsOwner.PrefabName(p.gameObject.name)))
            {
                // World and dungeon containers are left without a builder.
                skippedPlaced++;
                continue;
            }
            var nv = p.GetComponent<ZNetView>();
            if (!nv || !nv.IsValid()) continue;
            // Ownership is claimed before writing, as in AfterCopy.
            if (!nv.IsOwner()) nv.ClaimOwnership();
            if (EditKeepsOwner.GiveLocalCreator(p)) given++;
        }
        // Containers skipped for an invalid view, or because no local player exists, are counted
        // in neither total.
        Console.instance.Print($"fixcreator: gave {given} container(s) within {radius}m a builder; "
            + $"left {skippedPlaced} world/dungeon container(s) alone.");
    }
}
