/*
 * Builds the objects of a named scene into the active scene. Build dispatches by name to one
 * method per scene. Each method creates GameObjects, adds components and sets their serialized
 * fields by name through Serialized.Fill, Set and Get. UI layers and list nodes are built as
 * assets through Engine.BuildAsset, and their setup callbacks, such as PartyEdit or Room, wire
 * nested layer prefabs, Spine lengths and parenting. Title creates the managers that persist
 * across scenes, and later scenes add SceneBasics. Home must build its camera before Room runs,
 * because Room finds the camera control with InScene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameModels.Unit;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Veldarex.Ixveto.Utility;

namespace HoloParade.Host
{
    // The scene and prefab table: the objects each scene holds, and only what the serialized fields can't tell by their types
    // (which prefab a field holds, list lengths the code indexes, Odin dictionaries, Spine animation lengths and events).
    public static partial class Scenes
    {
        /// <summary>
        /// Each known name runs its builder; an unknown name builds nothing. Every path returns
        /// null.
        /// </summary>
        public static GameObject Build(string scene)
        {
            switch (scene)
            {
                case "Title": Title(); break;
                case "Opening": Opening(); break;
                case "Home": Home(); break;
                case "Battle": Battle(); break;
                case "Staffroll": Staffroll(); break;
                case "IsogeMikochi": IsogeMikochi(); break;
                case "FromVeldarex": FromVeldarex(); break;
                default: break;
            }
            return null;
        }

        // ---- scenes ----

        static void Title()
        {
            PersistentManagers();
            New<TitleScript>("TitleScript");
            New<DataResetButton>("DataResetButton");
        }

        // The managers a shipped first scene holds; each keeps itself over scene loads (DontDestroyOnLoad in its Init).
        static void PersistentManagers()
        {
            // The pairs passed to New are field names and values, so SaveDataManager's DebugMode
            // field is set to false.
            New<SaveDataManager>("SaveDataManager", ("DebugMode", false));
            New<LocalizationManager>("LocalizationManager");
            New<MasterDataManager>("MasterDataManager");
            // Anchors from (0,0) to (1,1) stretch the fade image to its parent's rect, so it
            // covers the parent at any aspect ratio.
            var fade = Serialized.Get<Image>(New<FadeManager>("FadeManager"), "FadeImage").rectTransform;
            fade.anchorMin = Vector2.zero;
            fade.anchorMax = Vector2.one;
            // Created bare with Add. Its loading-screen dictionary is assigned first, and
            // Serialized.Fill runs on it afterwards at the end of this block.
            var loader = Add<SceneLoadManager>("SceneLoadManager");
            // Both loading screens are children of the loader, created inactive and keyed by
            // LoadingScreenName.
            loader.LoadingScreenObjList = new Dictionary<SceneLoadManager.LoadingScreenName, GameObject>
            {
                [SceneLoadManager.LoadingScreenName.Simple] = Child<DefaultLoadingScreen>(loader, "DefaultLoadingScreen", false).gameObject,
                [SceneLoadManager.LoadingScreenName.Paper] = Child<LoadingScreenWithProgressBar>(loader, "LoadingScreenWithProgressBar", false).gameObject,
            };
            Serialized.Fill(loader);
            New<BgmManager>("BgmManager");
            // SEManager goes onto the same GameObject as a newly added AudioSource.
            var se = new GameObject("SEManager").AddComponent<AudioSource>().gameObject.AddComponent<SEManager>();
            // Every RegularSE value gets its own blank clip, named "SE_" followed by the value's
            // name.
            se.RegularUISounds = EnumMap<SEManager.RegularSE, AudioClip>(k => Blank<AudioClip>("SE_" + k));
            Serialized.Fill(se);
        }

        // What every scene after the title holds besides its own objects: its mixer and, where layers open, its UI layer stack.
        static void SceneBasics(bool layers)
        {
            // Only scenes that open UI layers get a layer manager; every caller gets a
            // MixerManager.
            if (layers) New<UiLayerManager>("UiLayerManager");
            New<MixerManager>("MixerManager");
        }

        static void Opening()
        {
            SceneBasics(true);
            // TextList and VoiceList each get 17 entries, so the two lists stay the same length.
            var opening = New<OpeningSceneManager>("OpeningSceneManager", ("TextList", 17), ("VoiceList", 17),
                ("ULConfirmSkipOpening", Layer<ULSkipOpeningConfirm>()));
            // Adds a Bloom override to the Volume's shared profile asset, not to a per-instance
            // copy.
            Serialized.Get<Volume>(opening, "Volume").sharedProfile.Add<Bloom>();
        }

        static void Home()
        {
            // The empty CameraTarget object given as chaseTarget is the one Room later finds
            // through InScene and gives a HomeCamera.
            var camera = MainCamera(new Vector3(0f, 0f, -10f)).gameObject;
            New(camera.AddComponent<HomeCameraControl>(), ("chaseTarget", new GameObject("CameraTarget")));
            SceneBasics(true);

            // One party-edit prefab is shared by HomeSceneManager's party button and
            // HomeTutorial's ULPartyControlPrefab.
            var partyEdit = Layer<ULPartyUnitEdit>(PartyEdit);
            var home = New<HomeSceneManager>("HomeSceneManager",
                ("ULTrophyPrefab", Layer<ULTrophy>(Trophy)), ("ULPartyEditPrefab", partyEdit), ("ULFloorSelectPrefab", Layer<ULFloorSelect>(FloorSelect)),
                ("ULTalentListPrefab", Layer<ULTalentList>(TalentList)), ("ULScoutGachaPrefab", Layer<ULScoutGacha>(ScoutGacha)), ("ULGameListPrefab", Layer<ULMiniGameList>(MiniGames)),
                ("ULPromotionPrefab", Layer<ULPromotion>(Promotion)), ("ULZukanUnitPrefab", Layer<ULZukanUnit>(Zukan)), ("ULConfigPrefab", Layer<ULConfig>(Config)),
                ("ULInputGiftCodePrefab", Layer<ULInputGiftCode>(GiftCode)), ("ULMailBoxPrefab", Layer<ULMailList>(MailList)),
                ("UL_GachaResultPrefab", Layer<ULScoutResult>(ScoutResult)), ("UL_QuitGameConfirmPrefab", Layer<ULQuitGameConfirm>()));
            foreach (var mark in new[] { home.NewMailIcon, home.NewTrophyIcon, home.PRPointCircle }) mark.AddComponent<Image>();
            // HUD pieces are grouped under the canvas corner that holds them. PRPointText then
            // nests inside PRPointCircle, which is itself under CanvasBottom.
            Parent(home.CanvasLeftTop, home.PlayerLevelText, home.PlayerNameText, home.ExpBar);
            Parent(home.CanvasRightTop, home.HoloCoinText, home.ScoutTicketText, home.MailBoxButton, home.NewMailIcon, home.TrophyButton, home.NewTrophyIcon,
                home.DictButton, home.ConfigButton, home.GiftCodeButton, home.QuitGameButton);
            Parent(home.CanvasBottom, home.ParadeButton, home.PartyEditButton, home.UnitListButton, home.ScoutButton, home.GameButton, home.PromButton, home.PRPointCircle);
            Parent(home.PRPointCircle, home.PRPointText);
            GachaMovie(home);

            var tutorial = New<HomeTutorial>("HomeTutorial", ("ULPartyControlPrefab", partyEdit));
            var talk = TalkBox(tutorial.TalkScenarioModule);
            // The four images only mark where the tutorial points (the Parade, party, scout and promotion buttons).
            foreach (var hidden in new Component[] { talk, tutorial.Arrow, tutorial.TapFingerCenter, tutorial.RayCastBlockImage,
                tutorial.BattleImage, tutorial.HenseiImage, tutorial.GachaImage, tutorial.PromotionImage }) hidden.gameObject.SetActive(false);
            // The tap image is deactivated on its own, besides TapFingerCenter's GameObject.
            tutorial.TapFingerCenter.TapImageObj.SetActive(false);

            // Room runs last, after the camera control created above exists for its InScene
            // lookup.
            Room();
        }

        // ---- building blocks ----

        static T Add<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

        /// <summary>
        /// Creates a named GameObject with T and fills the given (field, value) pairs on it.
        /// </summary>
        static T New<T>(string name, params (string, object)[] given) where T : Component => Serialized.Fill(Add<T>(name), given);

        static T New<T>(T component, params (string, object)[] given) where T : Component => Serialized.Fill(component, given);

        /// <summary>
        /// SetParent with false keeps the child's local position. The active flag is applied after
        /// parenting and defaults to true.
        /// </summary>
        static T Child<T>(Component parent, string name, bool active = true) where T : Component
        {
            var c = New<T>(name);
            c.transform.SetParent(parent.transform, false);
            c.gameObject.SetActive(active);
            return c;
        }

        // A UI layer prefab: an asset (in no scene, woken only when instantiated) carrying its layer component.
        static GameObject Layer<T>(Action<T> setup = null, params (string, object)[] given) where T : UiLayer => Engine.BuildAsset(() =>
        {
            // The layer's GameObject is named after its component type, for example "ULConfig".
            var layer = New<T>(typeof(T).Name, given);
            setup?.Invoke(layer);
            return layer.gameObject;
        });

        static T Blank<T>(string name) where T : UnityEngine.Object => (T)Engine.CreateBlank(typeof(T), name);

        /// <summary>
        /// One entry per enum value. An enum with two names for one value would make ToDictionary
        /// throw on the repeated key.
        /// </summary>
        static Dictionary<TKey, TValue> EnumMap<TKey, TValue>(Func<TKey, TValue> make) where TKey : struct, Enum =>
            Enum.GetValues<TKey>().ToDictionary(k => k, make);

        /// <summary>
        /// Parent and children may mix GameObjects and Components; each child keeps its local
        /// transform values under the new parent.
        /// </summary>
        static void Parent(object parent, params object[] children)
        {
            var p = Transform(parent);
            foreach (var c in children) Transform(c).SetParent(p, false);
        }

        /// <summary>
        /// An object that is neither a GameObject nor a Component fails the cast and throws.
        /// </summary>
        static Transform Transform(object o) => o is GameObject go ? go.transform : ((Component)o).transform;

        /// <summary>
        /// Defines each length on the skeleton's data asset and returns that asset, so callers can
        /// chain Define for animations that carry events, as Room does.
        /// </summary>
        static SkeletonDataAsset Animations(SkeletonAnimation skeleton, params (string name, float seconds)[] animations)
        {
            foreach (var (name, seconds) in animations) skeleton.skeletonDataAsset.Define(name, seconds);
            return skeleton.skeletonDataAsset;
        }

        // The talk box's face icons, one for each icon the tutorial texts name.
        static Dictionary<int, Sprite> FaceIcons()
        {
            // A missing MstTutorialText asset yields an empty dictionary. Ids of 0 or below are
            // skipped and repeats are merged, so icon ids 3, 3, 0, 5 give keys 3 and 5 with
            // sprites FaceIcon_3 and FaceIcon_5.
            var texts = Resources.Load<MstTutorialText>(Const.RESOURCE_MST_DIR + "MstTutorialText");
            var ids = texts == null ? Enumerable.Empty<int>() : texts.Entities.Select(e => e.IconId).Where(id => id > 0).Distinct();
            return ids.ToDictionary(id => id, id => Blank<Sprite>("FaceIcon_" + id));
        }

        // A tutorial's talk box: its face icons, its parts under their boxes, the skip dialog closed, its canvas above the layers.
        static TalkScenarioModule TalkBox(TalkScenarioModule talk)
        {
            talk.imageIconDictionary = FaceIcons();
            Parent(talk.talkBoxContainer, talk.talkTextUi, talk.nameTextContainer, talk.faceIconContainer, talk.ArrowObj);
            Parent(talk.nameTextContainer, talk.nameTextUi);
            Parent(talk.faceIconContainer, talk.faceIcon);
            Parent(talk.skipConfirmDialog, talk.skipCancelButton, talk.skipDetermineButton);
            talk.skipConfirmDialog.SetActive(false);
            talk.gameObject.AddComponent<Canvas>().sortingOrder = 1;
            return talk;
        }

        static Camera MainCamera(Vector3 position)
        {
            // The MainCamera tag lets Camera.main return this camera.
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.transform.position = position;
            return camera.AddComponent<Camera>();
        }

        // The four volume sliders of a settings or pause layer, from -10 (-80 dB) to max, wired to the layer's handlers.
        static void VolumeSliders(Component layer, float max)
        {
            // Config passes 5 as max, so each of the four sliders spans from -10 to 5.
            foreach (var (slider, handler) in new[] { ("MasterSlider", "ChangeMasterVol"), ("BgmSlider", "ChangeBgmVol"), ("SeSlider", "ChangeSeVol"), ("VoiceSlider", "ChangeVoiceVol") })
            {
                var s = Serialized.Get<Slider>(layer, slider);
                s.minValue = -10f;
                s.maxValue = max;
                PersistentListeners.Add(s.onValueChanged, layer, handler);
            }
        }
    }
}
