/*
 * Gets a numeric ID from UniqueIDManager for the serialized component, under a category string
 * taken from that component's type. It can tag the game object's name with the ID, and it releases
 * the ID on destroy. The category is the type ID in decimal, or the player's slot index, an
 * underscore and the type ID when requested for a player, and it is cached once built.
 * GetCategoryClearName turns the numeric parts back into UniqueIDType names.
 */
using Cyrotor;

using UnityEngine;

public class UniqueID : MonoBehaviour
{
    #region Constants

    private static readonly char CATEGORY_FOR_PLAYER_NAME_SEPARATOR = '_';

    #endregion

    #region Fields

    [SerializeField]
    private Component instance;

    [SerializeField]
    protected bool requestUniqueIDOnAwake = false;

    [SerializeField]
    protected bool uniqueName = false;

    private Cyrotor.StaticString category;

    private Cyrotor.StaticString categoryClearName;

    private GameNetworkManager gameNetManager;
    #endregion

    #region Properties

    /// <summary>
    /// Starts at 0; a positive value blocks further requests and is unregistered on destroy.
    /// </summary>
    public int ID { get; private set; }

    #endregion

    #region Methods

    public Cyrotor.StaticString GetCategory()
    {
        if (category == null)
        {
            category = GetTypeIDStr();
        }
        return category;
    }

    public Cyrotor.StaticString GetCategoryClearName()
    {
        if (categoryClearName == null)
        {
            string categoryName = GetCategory().ToString();
            int index = categoryName.IndexOf(CATEGORY_FOR_PLAYER_NAME_SEPARATOR);

            if (index >= 0)
            {
                string[] categoryTemp = categoryName.Split(CATEGORY_FOR_PLAYER_NAME_SEPARATOR);
                // Example: category 2_5 becomes 2_ followed by the UniqueIDType name for 5, while
                // a plain 5 becomes that name alone.
                categoryName = string.Format("{0}{1}{2}", categoryTemp[0], CATEGORY_FOR_PLAYER_NAME_SEPARATOR, int.Parse(categoryTemp[1]).ToEnum<UniqueIDType>().ToString());
            }
            else
            {
                categoryName = int.Parse(categoryName).ToEnum<UniqueIDType>().ToString();
            }

            categoryClearName = new Cyrotor.StaticString(categoryName);
        }
        return categoryClearName;
    }

    private Cyrotor.StaticString GetTypeIDStr()
    {
        var type = instance.GetType();
        var uniqueIdTypeInt = UniqueIDManager.GetTypeID(type);
        string uiq_typeIDStr = uniqueIdTypeInt.ToString();
        return uiq_typeIDStr;
    }

    public void RequestUniqueIDForPlayer(ulong playerID)
    {
        if (gameNetManager == null)
        {
            gameNetManager = SingletonManager.Get<GameNetworkManager>(throwOnError: true);
        }

        // category > setting it up now so that its value is still available on destroy
        int systemIDForprefix = gameNetManager.GetPlayerSlotIndex(playerID);
        string uiq_typeIDStr = GetTypeIDStr();
        // Example: slot index 2 and type ID 5 give category 2_5, which replaces any cached
        // category.
        category = string.Format("{0}{1}{2}", systemIDForprefix, CATEGORY_FOR_PLAYER_NAME_SEPARATOR, uiq_typeIDStr);

        RequestUniqueID();
    }

    public void RequestUniqueID()
    {
        // A second request only logs an error, and the first ID is kept.
        if (ID > 0)
        {
            Diagnostics.LogError(name + " > RequestUniqueID: ID already set to " + ID);
            return;
        }

        // unique ID name & set id
        var category = GetCategory();
        ID = UniqueIDManager.RequestUniqueID(instance, category);

        if (uniqueName)
        {
            if (name.Contains("#"))
            {
                // This only logs, and the suffix is still appended.
                Diagnostics.LogError(this.GetScenePath() + " > name already contains a unique ID!");
            }

            var goName = name;
            // Example: a game object named Door with category 2_5 and ID 42 is renamed
            // Door[2_5#42].
            name = goName + "[" + category + "#" + ID + "]";
        }
    }

    protected virtual void Awake()
    {
        if (requestUniqueIDOnAwake)
        {
            RequestUniqueID();
        }
    }

    private void OnDestroy()
    {
        if (ID > 0)
        {
            // Uses the cached category, so a player category set earlier is the one released.
            UniqueIDManager.UnregisterUniqueID(GetCategory(), ID);
        }

        if (instance != null)
        {
            if (gameNetManager == null)
            {
                gameNetManager = SingletonManager.Get<GameNetworkManager>(throwOnError: true);
            }
            if (gameNetManager != null)
            {
                // Lets GameNetworkManager drop whatever it cached for this component.
                gameNetManager.ClearCachedComponents(instance);
            }
        }
    }

    #endregion
}
