// The host's part, as the game and the mod loader would do it: loads the plug-in, lays out a small
// world, moves a chest once in the V+ editing mode, then runs each line of standard input as a
// console command. The tests start from Load and Build too.
using System;
using Jotunn.Managers;
using UnityEngine;
using ValheimPlus;

public static class Program
{
    // Loads the plug-in as the mod loader does, then adds the console, an item database with a
    // hammer whose build table lists piece_chest, and the local player.
    public static void Load()
    {
        new GameObject("BepInEx").AddComponent<EditKeepsOwner>();
        System.Console.WriteLine("Console commands: " + string.Join(", ", CommandManager.Instance.Commands.Keys));
        new GameObject("Console").AddComponent<Console>();
        var hammer = new GameObject("Hammer");
        hammer.AddComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = new PieceTable { m_pieces = { new GameObject("piece_chest") } };
        new GameObject("ObjectDB").AddComponent<ObjectDB>().m_items.Add(hammer);
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer.m_playerID = 1;
    }

    // A piece whose network record names the given builder (0 for none), with a Container if asked.
    public static Piece Build(string name, Vector3 position, long creator, bool container)
    {
        var piece = new GameObject(name);
        piece.transform.position = position;
        piece.AddComponent<ZNetView>().GetZDO().Set(ZDOVars.s_creator, creator);
        if (container) piece.AddComponent<Container>();
        return piece.AddComponent<Piece>();
    }

    public static void Main()
    {
        Load();
        var chest = Build("piece_chest", new Vector3(2, 0, 0), 42, true);
        var record = chest.GetComponent<ZNetView>().GetZDO();
        record.Set(ZDOVars.s_creatorIndex, 7, false);
        record.Set(ZDOVars.s_creatorName, "Other");
        Build("piece_chest", new Vector3(3, 0, 0), 0, true);
        Build("dungeon_chest", new Vector3(4, 0, 0), 0, true);
        Build("piece_chest", new Vector3(15, 0, 0), 0, true);

        AEM.HitPiece = chest;
        AEM.listenToHotKeysAndDoWork();

        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (CommandManager.Instance.Commands.TryGetValue(words[0], out var command)) command.Run(words[1..]);
            else Console.instance.Print("Unknown command: " + words[0]);
        }
    }
}
