/*
 * Runs a game session from Unity's lifecycle and serves as that session's model loader and UI.
 * OnEnable creates and initialises the game, notifies the main camera by SendMessage, and
 * registers the leaderboard and account-session RPC handlers. Update forwards each frame to the
 * game, and OnDisable undoes the setup and drops the reference. Entity views come from a pool
 * keyed by model name and are tracked by uid in modelMap. Login, leave and texture RPCs are
 * encoded and sent on game.network, and each player tick is copied so a change from dead to alive
 * can be detected.
 */
using UnityEngine;
using Next.Packets;
using Next.EntityPkg;
using Next.UI;
using AssemblyCSharp;
using System;
using Common.Pool;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Threading;

public class GameBehaviour : MonoBehaviour, IModelLoader, IUI
{
    private const string TAG = "GameBehaviour";
    private GameObject orb;
    private GameObject player;
    private GameObject whirlPool;
    private GameObject loadingUIPrefab;

    /// <summary>
    /// The creator built in Awake holds three prefabs, keyed "GamePlayer", "Dot" and "Whirlpool".
    /// </summary>
    private Pool<string, GameObject> viewPool;

    /// <summary>
    /// Hidden from Unity serialization. It is null before OnEnable and after OnDisable. Update and
    /// getPlayer check for null, but the Send methods and handler wrappers need it set, so call
    /// them only while this component is enabled.
    /// </summary>
    [NonSerialized]
    public Next.Game.Game game = null;

    /// <summary>
    /// The last stored tick of the local player. SetPlayerTick compares its dead flag with the next
    /// tick's to detect a respawn.
    /// </summary>
    private Entity playerTick;
    /// <summary>
    /// Views currently handed out, keyed by entity uid, so CleanModels can destroy them all on
    /// disable.
    /// </summary>
    private Dictionary<uint, NetworkModel> modelMap = new Dictionary<uint, NetworkModel>();

    /// <summary>
    /// Server address, filled by FindServer in Start and passed to EnterGame with port "80".
    /// </summary>
    private string ipv4;

    void Awake()
    {
        orb = Resources.Load("PrefabsAssets/Orb", typeof(GameObject)) as GameObject;
        player = Resources.Load("PrefabsAssets/PlayerPref", typeof(GameObject)) as GameObject;
        whirlPool = Resources.Load("PrefabsAssets/WhirlPool", typeof(GameObject)) as GameObject;
        loadingUIPrefab = Resources.Load("PrefabsAssets/LoadingUI", typeof(GameObject)) as GameObject;

        // These keys must match the modelName values later passed to LoadModel and RemoveModel.
        Dictionary<string, UnityEngine.GameObject> cachedGameObjects = new Dictionary<string, UnityEngine.GameObject>(3);
        cachedGameObjects.Add("GamePlayer", player);
        cachedGameObjects.Add("Dot", orb);
        cachedGameObjects.Add("Whirlpool", whirlPool);

        viewPool = new Pool<string, UnityEngine.GameObject>(new GameObjectCreator<string>(cachedGameObjects));
    }

    void OnEnable()
    {
        Debug.Log("GameBehaviour OnEnable");
        game = new Next.Game.Game();

        game.SetModelLoader(this);
        game.SetUI(this);
        game.Init();

        // GameMainController sits on the main camera and registers its Dead and enter-world
        // handlers through this component, so this call must come after game is created.
        Camera.main.SendMessage("OnGameEnable");
        AddHandlers();
    }

    private void AddHandlers()
    {
        AddRpcHandler(RpcMethod.LEADERBOARD, OnLeaderboardRpc);
        AddRpcHandler(RpcMethod.ACCOUNT_SESSION, OnAccountSession);
    }


    private void RemoveHandlers()
    {
        RemoveRpcHandler(RpcMethod.LEADERBOARD, OnLeaderboardRpc);
        RemoveRpcHandler(RpcMethod.ACCOUNT_SESSION, OnAccountSession);
    }

    /// <summary>
    /// The session is stored even when decoding yields null, but only a non-null session is
    /// broadcast and used to refresh user info.
    /// </summary>
    public void OnAccountSession(RpcRespond data)
    {
        AccountSession session = RpcDecoder.DecodeAccountSession((Dictionary<string, object>)data.response);
        Debug.Log("AccountSession:" + session?.status);
        GameModule.Instance.AccountSession = session;
        if(session!=null)
        {
            RpcSignal.accountSessionRpcSignal.Dispatch(session);
            UserModule.Instance.UpdateUserInfo(session.user);
            UserModule.Instance.GetUser(null);
        }
    }

    public void OnLeaderboardRpc(RpcRespond data)
    {
        // The response is cast to an array of dictionaries, so any other payload type throws
        // InvalidCastException here.
        List<LeaderboardRpc> list = RpcDecoder.DecodeLeaderboard((Dictionary<string, object>[])data.response);
        Debug.Log("leaderboard size:" + list.Count);
        RpcSignal.leaderboardRpcSignal.Dispatch(list);
    }

    void Start()
    {
        Thread thread = Thread.CurrentThread;
        Debug.LogFormat("Thread Name:{0}, id: {1}", thread.Name, thread.ManagedThreadId);
        FindServer();
        ShopModule.Instance.GetShopItems();
        UserModule.Instance.Init();

    }

    void Update()
    {
        if (game == null)
        {
            //when onDisable called...
            return;
        }
        game.Update();
    }

    /// <summary>
    /// Returns null when no game is running, nothing is followed, or the followed object has no
    /// model.
    /// </summary>
    public GameObject getPlayer()
    {
        if (game == null || game.followObject == null)
        {
            return null;
        }
        var model = game.followObject.GetModel();
        if(model == null)
        {
            return null;
        }
        return model.gameObject;
    }

    public void StartGame(string name)
    {
        Debug.Log("GameBehaviour StartGame");
        game.EnterGame(name, this.ipv4, "80");
    }

    /// <summary>
    /// Does nothing unless the user is logged in. Called from GameMainController.OnEnterWorld.
    /// </summary>
    public void SendLogin()
    {
        if(UserModule.Instance.IsLogin == false)
        {
            return;
        }
        var rpc = new LoginRpc();
        rpc.name = "Login";
        rpc.token = UserModule.Instance.GetUserKey();
        game.network.SendRpc(RpcEncoder.EncodeLogin(rpc));
    }

    //退出当前游戏
    public void SendLeaveGame()
    {
        var rpc = new LeaveGame();
        rpc.name = "LeaveGame";
        game.network.SendRpc(RpcEncoder.EncodeLeaveGame(rpc));
    }
    public void SendSetTexture()
    {
        if (UserModule.Instance.IsLogin == false)
        {
            return;
        }
        var rpc = new SetTextureRpc();
        rpc.name = "SetTexture";
        rpc.textureId = (uint)UserModule.Instance.CurrentItemId;
        game.network.SendRpc(RpcEncoder.EncodeSetTexture(rpc));
    }

    /// <summary>
    /// GameMainController is notified first so it can remove its handlers while game still exists.
    /// A null leaderboard is then dispatched to listeners. Auto reconnect is switched off before
    /// deInit, and game is cleared last, which makes Update return early.
    /// </summary>
    void OnDisable()
    {
        Debug.Log("GameBehaviour OnDisable");
        Camera.main.SendMessage("OnGameDisable");
        RemoveHandlers();
        RpcSignal.leaderboardRpcSignal.Dispatch(null);
        CleanModels();
        game.network.autoReconnect = false;
        game.deInit();

        game.SetUI(null);
        game = null;
    }

    /// <summary>
    /// Called by GameMainController.OnRespawned to show the player's view again at full alpha. The
    /// view needs a PlayerBehaviour component.
    /// </summary>
    public void ActivePlayer()
    {
        if (game.followObject != null && game.followObject.GetModel() != null)
        {
            GameObject gop = game.followObject.GetModel().gameObject;
            gop.SetActive(true);
            gop.GetComponent<PlayerBehaviour>().SetAlpha(1.0f);
        }
    }

    /// <summary>
    /// Logs and returns when GameConfig gives a non-empty address.
    /// </summary>
    public void FindServer()
    {
        this.ipv4 = GameConfig.Instance.getGameServerAddress();
        if (!string.IsNullOrEmpty(this.ipv4))
        {
            Debug.Log("findserver with config server:" + this.ipv4);
            return;
        }

        this.ipv4 = GameConfig.Instance.getGameServerAddress();
    }

    /// <summary>
    /// Takes a pooled view and places it at the entity's x and y with z set to 0. Dictionary.Add
    /// throws ArgumentException if that uid is already mapped.
    /// </summary>
    public NetworkModel LoadModel(string modelName, Entity data)
    {
        GameObject view = viewPool.Create(modelName);
        NetworkModel model = view.GetComponent<NetworkModel>();
        view.transform.position = new Vector3((float)data.position.x, (float)data.position.y, 0);
        model.modelName = modelName;
        modelMap.Add(data.uid.Value, model);
        return model;
    }

    /// <summary>
    /// The pool key is the modelName that LoadModel stored on the model.
    /// </summary>
    public void RemoveModel(NetworkModel model)
    {
        modelMap.Remove(model.uid);
        string key = model.modelName;
        viewPool.Release(key, model.gameObject);
    }

    /// <summary>
    /// Views are destroyed here rather than returned to the pool, and then the map is cleared.
    /// </summary>
    private void CleanModels()
    {
        foreach (var item in modelMap)
        {
            Destroy(item.Value.gameObject);
        }
        modelMap.Clear();
    }

    /// <summary>
    /// Stores a new Entity filled from the tick. If the stored tick has dead == 1 and the new one
    /// has dead == 0, the respawn branch runs once before the stored tick is replaced.
    /// </summary>
    public void SetPlayerTick(Entity tick)
    {
        Entity copy = new Entity();
        copy.FillMissField(tick);

        //player resurrected...
        if (copy.dead == 0 && playerTick != null && playerTick.dead == 1)
        {
            Debug.Log("Player is now alive again...");

            // Switches the UI back to the in-game screen.
            Camera.main.GetComponent<GameMainController>().OnRespawned();
            //set the position of player to newest packet...
            var entity = game.world.getLocalPlayer().GetEntity();
            // The current tick and the target tick are both overwritten, so neither keeps the
            // position from before death.
            entity.OverrideFromTick(copy);
            entity.OverrideTargetTick(copy);

            //reenable input...
            game.inputManager.setEnable(true);
            //if we did not enable this...coordinate will be weird when player dead...
            game.renderer.Follow(game.world.getLocalPlayer().GetEntity());
        }

        playerTick = copy;
        GameModule.Instance.SetPlayerTick(playerTick);
    }

    /// <summary>
    /// These four wrappers pass calls straight to game and need it to be non-null.
    /// </summary>
    public void AddRpcHandler(string rpcName, Callback<RpcRespond> callback)
    {
        game.AddRpcHandler(rpcName, callback);
    }
    public void RemoveRpcHandler(string rpcName, Callback<RpcRespond> callback)
    {
        game.RemoveRpcHandler(rpcName, callback);
    }

    public void AddEnterWorldHandler(Callback<EnterWorldRespond> callback)
    {
        game.AddEnterWorldHandler(callback);
    }

    public void RemoveEnterWorldHandler(Callback<EnterWorldRespond> callback)
    {
        game.RemoveEnterWorldHandler(callback);
    }

}
