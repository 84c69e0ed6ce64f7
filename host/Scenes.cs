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
        public static GameObject Build(string scene)
        {
            switch (scene)
            {
                case "Title": Title(); break;
                case "Opening": Opening(); break;
                case "Home": Home(); break;
                case "Battle": Battle(); break;
                case "Staffroll": case "IsogeMikochi": SceneBasics(true); break;
                case "FromVeldarex": SceneBasics(false); break;
                default: break;
            }
            return null;
        }

        // Resources prefab paths (the title, opening and home load none by path).
        public static GameObject Prefab(string path) => BattlePrefab(path);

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
            New<SaveDataManager>("SaveDataManager", ("DebugMode", false));
            New<LocalizationManager>("LocalizationManager");
            New<MasterDataManager>("MasterDataManager");
            var fade = Serialized.Get<Image>(New<FadeManager>("FadeManager"), "FadeImage").rectTransform;
            fade.anchorMin = Vector2.zero;
            fade.anchorMax = Vector2.one;
            var loader = Add<SceneLoadManager>("SceneLoadManager");
            loader.LoadingScreenObjList = new Dictionary<SceneLoadManager.LoadingScreenName, GameObject>
            {
                [SceneLoadManager.LoadingScreenName.Simple] = Child<DefaultLoadingScreen>(loader, "DefaultLoadingScreen", false).gameObject,
                [SceneLoadManager.LoadingScreenName.Paper] = Child<LoadingScreenWithProgressBar>(loader, "LoadingScreenWithProgressBar", false).gameObject,
            };
            Serialized.Fill(loader);
            New<BgmManager>("BgmManager");
            var se = new GameObject("SEManager").AddComponent<AudioSource>().gameObject.AddComponent<SEManager>();
            se.RegularUISounds = EnumMap<SEManager.RegularSE, AudioClip>(k => Blank<AudioClip>("SE_" + k));
            Serialized.Fill(se);
        }

        // What every later scene holds: its mixer and, where layers open, its UI layer stack. The scenes' own objects come with their jobs.
        static void SceneBasics(bool layers)
        {
            if (layers) New<UiLayerManager>("UiLayerManager");
            New<MixerManager>("MixerManager");
        }

        static void Opening()
        {
            SceneBasics(true);
            var opening = New<OpeningSceneManager>("OpeningSceneManager", ("TextList", 17), ("VoiceList", 17),
                ("ULConfirmSkipOpening", Layer<ULSkippOpeningConfirm>()));
            Serialized.Get<Volume>(opening, "Volume").sharedProfile.Add<Bloom>();
        }

        static void Home()
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.transform.position = new Vector3(0f, 0f, -10f);
            camera.AddComponent<Camera>();
            New(camera.AddComponent<HomeCameraControl>(), ("chaseTarget", new GameObject("CameraTarget")));
            SceneBasics(true);

            var partyEdit = Layer<ULPartyUnitEdit>();
            var home = New<HomeSceneManager>("HomeSceneManager",
                ("ULTrophyPrefab", Layer<ULTrophy>()), ("ULPartyEditPrefab", partyEdit), ("ULFloorSelectPrefab", Layer<ULFloorSelect>()),
                ("ULTalentListPrefab", Layer<ULTalentList>()), ("ULScoutGachaPrefab", Layer<ULScoutGacha>()), ("ULGameListPrefab", Layer<ULMiniGameList>()),
                ("ULPromotionPrefab", Layer<ULPromotion>()), ("ULZukanUnitPrefab", Layer<ULZukanUnit>()), ("ULConfigPrefab", Layer<ULConfig>(Config)),
                ("ULInputGiftCodePrefab", Layer<ULInputGiftCode>()), ("ULMailBoxPrefab", Layer<ULMailList>()),
                ("UL_GachaResultPrefab", Layer<ULScoutResult>()), ("UL_QuitGameConfirmPrefab", Layer<ULQuitGameConfirm>()));
            foreach (var mark in new[] { home.NewMailIcon, home.NewTrophyIcon, home.PRPointCircle }) mark.AddComponent<Image>();
            Parent(home.CanvasLeftTop, home.PlayerLevelText, home.PlayerNameText, home.ExpBar);
            Parent(home.CanvasRightTop, home.HoloCoinText, home.ScoutTicketText, home.MailBoxButton, home.NewMailIcon, home.TrophyButton, home.NewTrophyIcon,
                home.DictButton, home.ConfigButton, home.GiftCodeButton, home.QuitGameButton);
            Parent(home.CanvasBottom, home.ParadeButton, home.PartyEditButton, home.UnitListButton, home.ScoutButton, home.GameButton, home.PromButton, home.PRPointCircle);
            Parent(home.PRPointCircle, home.PRPointText);
            home.GachaMovie.skeletonDataAsset.Define("animation", 6f);
            foreach (var hidden in new Component[] { home.GachaMovie, home.GachaMovieSkipBtn }) hidden.gameObject.SetActive(false);
            home.GachaEffect.SetActive(false);

            var tutorial = New<HomeTutorial>("HomeTutorial", ("ULPartyControlPrefab", partyEdit));
            var talk = tutorial.TalkScenarioModule;
            talk.imageIconDictionary = FaceIcons();
            Parent(talk.talkBoxContainer, talk.talkTextUi, talk.nameTextContainer, talk.faceIconContainer, talk.ArrowObj);
            Parent(talk.nameTextContainer, talk.nameTextUi);
            Parent(talk.faceIconContainer, talk.faceIcon);
            Parent(talk.skipConfirmDialog, talk.skipCancelButton, talk.skipDetermineButton);
            // The four images only mark where the tutorial points (the Parade, party, scout and promotion buttons).
            foreach (var hidden in new Component[] { talk, tutorial.Arrow, tutorial.TapFingerCenter, tutorial.RayCastBlockImage,
                tutorial.BattleImage, tutorial.HenseiImage, tutorial.GachaImage, tutorial.PromotionImage }) hidden.gameObject.SetActive(false);
            talk.skipConfirmDialog.SetActive(false);
            tutorial.TapFingerCenter.TapImageObj.SetActive(false);

            var sofa = Add<SofaRandomEvent>("_sofaRandomEvent");
            New(sofa, ("_upaAkutanCollider", sofa.gameObject.AddComponent<BoxCollider2D>()));
            var events = New<HomeRandomEventManager>("HomeRandomEventManager", ("_sofaRandomEvent", sofa), ("_initialVoices", 2), ("_regularVoices", 3));
            Parent(events, sofa);
            Animations(events._nodokaRandomEvent.NodokaChanSkeletonAnimation, ("Standby", 3f), ("Standby_AshiBurabura", 4f), ("Standby_Sleeping", 2f))
                .Define("Standby_SleepFall", 2f, ("NodokaSleep", 1.5f)).Define("Standby_WakeUp", 1.5f, ("NodokaWokeUp", 0.5f));
            events._nodokaRandomEvent.NodokaAbsentObj.SetActive(false);
            Animations(events._partitionRandomEvent.PartitionSkeletonAnimation, ("Default", 4f), ("OkaKoro", 3f), ("Mio", 3f), ("Mio_SleepStart", 1.5f),
                ("Mio_SleepLoop", 2f), ("Mio_WakeUp", 1.5f)).Define("OkaKoro_Hoeru", 2f, ("KoroneWaon", 0.6f));
            Animations(events._AchanRandomEvent.AchanSkeletonAnimation, ("Standby_Home", 4f), ("Standby_Nobi", 3f), ("Mouth/Nico", 1f));
            Animations(events._sofaRandomEvent.SkeletonAnimation, ("Default", 4f), ("ShishiLamy", 4f), ("BotanFaceEyeOpen", 1f), ("UpaAkutan", 3f),
                ("UpaAkutanPush", 1f), ("Marine", 5f));
            Animations(events._frontSpaceRandomEvent.SkeletonAnimation, ("Default", 4f), ("Gura", 4f));

            var poster = Add<Poster>("Poster");
            poster.transform.position = new Vector3(6f, 2f, 0f);
            poster.gameObject.AddComponent<BoxCollider2D>();
            Serialized.Fill(poster);
        }

        // ---- layer prefabs ----

        // The settings layer: volume sliders in the mixer's range (-80 dB … 0 dB), language and screen-mode choices, inspector-wired handlers.
        static void Config(ULConfig config)
        {
            foreach (var (slider, handler) in new[] { ("MasterSlider", "ChangeMasterVol"), ("BgmSlider", "ChangeBgmVol"), ("SeSlider", "ChangeSeVol"), ("VoiceSlider", "ChangeVoiceVol") })
            {
                var s = Serialized.Get<Slider>(config, slider);
                s.minValue = -10f;
                s.maxValue = 0f;
                PersistentListeners.Add(s.onValueChanged, config, handler);
            }
            Options(Serialized.Get<TMP_Dropdown>(config, "LangDropdown"), config, "ChangeLang", "日本語", "English", "Bahasa Indonesia");
            Options(Serialized.Get<TMP_Dropdown>(config, "ScreenDropdown"), config, "ChangeScreenMode", "Full Screen", "Window");
        }

        static void Options(TMP_Dropdown dropdown, UnityEngine.Object target, string handler, params string[] options)
        {
            dropdown.AddOptions(options.ToList());
            PersistentListeners.Add(dropdown.onValueChanged, target, handler);
        }

        // ---- building blocks ----

        static T Add<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

        static T New<T>(string name, params (string, object)[] given) where T : Component => Serialized.Fill(Add<T>(name), given);

        static T New<T>(T component, params (string, object)[] given) where T : Component => Serialized.Fill(component, given);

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
            var layer = New<T>(typeof(T).Name, given);
            setup?.Invoke(layer);
            return layer.gameObject;
        });

        static T Blank<T>(string name) where T : UnityEngine.Object => (T)Engine.CreateBlank(typeof(T), name);

        static Dictionary<TKey, TValue> EnumMap<TKey, TValue>(Func<TKey, TValue> make) where TKey : struct, Enum =>
            Enum.GetValues<TKey>().ToDictionary(k => k, make);

        static void Parent(object parent, params object[] children)
        {
            var p = Transform(parent);
            foreach (var c in children) Transform(c).SetParent(p, false);
        }

        static Transform Transform(object o) => o is GameObject go ? go.transform : ((Component)o).transform;

        static SkeletonDataAsset Animations(SkeletonAnimation skeleton, params (string name, float seconds)[] animations)
        {
            foreach (var (name, seconds) in animations) skeleton.skeletonDataAsset.Define(name, seconds);
            return skeleton.skeletonDataAsset;
        }

        // The talk box's face icons, one for each icon the tutorial texts name.
        static Dictionary<int, Sprite> FaceIcons()
        {
            var texts = Resources.Load<MstTutorialText>(Const.RESOURCE_MST_DIR + "MstTutorialText");
            var ids = texts == null ? Enumerable.Empty<int>() : texts.Entities.Select(e => e.IconId).Where(id => id > 0).Distinct();
            return ids.ToDictionary(id => id, id => Blank<Sprite>("FaceIcon_" + id));
        }
    }
}
