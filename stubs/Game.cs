// Stand-in for the game's own classes that the plug-in uses: pieces, their network records, the
// local player, the item database and the console. No network: every record lives in this process.
using System.Collections.Generic;
using System.Linq;
using Splatform;
using UnityEngine;

public class Piece : MonoBehaviour
{
    private static readonly List<Piece> s_allPieces = new List<Piece>();

    private long m_creator;

    // A piece takes its builder from its network record when it wakes, so a fresh copy has none.
    private void Awake()
    {
        var view = GetComponent<ZNetView>();
        m_creator = view ? view.GetZDO().GetLong(ZDOVars.s_creator, 0L) : 0L;
        s_allPieces.Add(this);
    }

    public long GetCreator() => m_creator;

    public void SetCreator(long uid, PlatformUserID userId)
    {
        m_creator = uid;
        GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_creator, uid);
    }

    public static void GetAllPiecesInRadius(Vector3 point, float radius, List<Piece> pieces)
        => pieces.AddRange(s_allPieces.Where(p => Vector3.Distance(p.transform.position, point) < radius));
}

// A new view has its own new, empty record, and owns it only once it claims it.
public class ZNetView : MonoBehaviour
{
    private readonly ZDO m_zdo = new ZDO();
    private bool m_owner;

    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_owner;
    public void ClaimOwnership() => m_owner = true;
    public ZDO GetZDO() => m_zdo;
}

// A network record: values by key, ints, longs and strings kept apart.
public class ZDO
{
    private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    private readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    private readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();

    public void Set(int key, int value, bool okForNotOwner) => m_ints[key] = value;
    public void Set(int key, long value) => m_longs[key] = value;
    public void Set(int key, string value) => m_strings[key] = value;
    public int GetInt(int key, int defaultValue) => m_ints.GetValueOrDefault(key, defaultValue);
    public long GetLong(int key, long defaultValue) => m_longs.GetValueOrDefault(key, defaultValue);
    public string GetString(int key, string defaultValue) => m_strings.GetValueOrDefault(key, defaultValue);
}

public static class ZDOVars
{
    public static readonly int s_creator = 1, s_creatorIndex = 2, s_creatorName = 3;
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public long m_playerID;

    public long GetPlayerID() => m_playerID;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake() => instance = this;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public class SharedData
        {
            public PieceTable m_buildPieces;
        }
    }
}

public class PieceTable
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class Container : MonoBehaviour { }

public class Console : MonoBehaviour
{
    public static Console instance;

    private void Awake() => instance = this;

    public void Print(string text) => System.Console.WriteLine(text);
}
