using System;
using System.Linq;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Veldarex.Ixveto.Utility;

namespace HoloParade.Host
{
    // Home's hub layers (mail, trophies, encyclopedia, settings, gift code, quit) and the room: its random Spine events,
    // the sofa, the poster and its link.
    public static partial class Scenes
    {
        // ---- mail ----

        static void MailList(ULMailList layer)
        {
            Serialized.Get<UiNodeList>(layer, "UiUnitListComponent").NodePrefab = ListNode<UiMailListNode>(node =>
            {
                Serialized.Get<GameObject>(node, "NewMailIcon").AddComponent<Image>().name = "UnreadIcon";
                Serialized.Get<GameObject>(node, "PresentIcon").AddComponent<Image>();
            });
            Serialized.Set(layer, "ULMailDetailPrefab", Layer<ULMailDetail>(detail => Serialized.Get<GameObject>(detail, "AlreadyReceivedObj").AddComponent<Image>()));
        }

        // ---- trophies ----

        static void Trophy(ULTrophy layer)
        {
            Serialized.Get<UiNodeList>(layer, "UiTrophyPlyrLvBnsListComponent").NodePrefab = ListNode<UiTrophyPlyrLvBnsNode>(TrophyMask);
            Serialized.Get<UiNodeList>(layer, "UiTrophyStgBnsListComponent").NodePrefab = ListNode<UiTrophyStgBnsNode>(TrophyMask);
            Serialized.Get<UiNodeList>(layer, "UiTrophyCollectBnsListComponent").NodePrefab = ListNode<UiTrophyCollectBnsNode>(TrophyMask);
        }

        // The mask over a bonus not reached yet.
        static void TrophyMask(UiNodeBase node) => Serialized.Get<Image>(node, "MaskImage").name = "NotReachedMask";

        // ---- gift code ----

        // The input field's inspector hook upper-cases and strips the code and re-evaluates the OK button.
        static void GiftCode(ULInputGiftCode layer)
        {
            Serialized.Set(layer, "ULGiftResultPrefab", Layer<ULGiftResult>());
            Serialized.Get<TextMeshProUGUI>(layer, "OkButtonLabel").text = "OK";
            var input = Serialized.Get<TMP_InputField>(layer, "InputField");
            PersistentListeners.Add(input.onValueChanged, layer, "OnChangeInputField");
        }

        // ---- settings ----

        // The settings layer: volume sliders from -10 to 5 (-80 dB … +10 dB) on the scene's mixer, language and screen-mode
        // choices, inspector-wired handlers.
        static void Config(ULConfig config)
        {
            VolumeSliders(config, 5f);
            var mixer = InScene<MixerManager>();
            if (mixer != null) Serialized.Set(config, "_mixer", mixer.Mixer);
            Options(Serialized.Get<TMP_Dropdown>(config, "LangDropdown"), config, "ChangeLang", "日本語", "English", "Bahasa Indonesia");
            Options(Serialized.Get<TMP_Dropdown>(config, "ScreenDropdown"), config, "ChangeScreenMode", "Full Screen", "Window");
        }

        static void Options(TMP_Dropdown dropdown, UnityEngine.Object target, string handler, params string[] options)
        {
            dropdown.AddOptions(options.ToList());
            PersistentListeners.Add(dropdown.onValueChanged, target, handler);
        }

        // ---- encyclopedia ----

        static void Zukan(ULZukanUnit layer)
        {
            Serialized.Get<UiNodeList>(layer, "UiUnitListComponent").NodePrefab = ListNode<UiZukanUnitNode>();
            Serialized.Set(layer, "ULZukanUnitDetailPrefab", Layer<ULZukanUnitDetail>(ZukanDetail));
        }

        // The snow dome viewer: its seasons' animations, and its camera on a child of its own (closing the layer resets it).
        static void ZukanDetail(ULZukanUnitDetail layer)
        {
            Serialized.Get<UiNodeList>(layer, "UiAuraVsIconList").NodePrefab = ListNode<UiAuraIconNode>();
            Serialized.Get<SkeletonGraphic>(layer, "SnowDomeAnim").skeletonDataAsset
                .Define("0_Awake", 1.5f).Define("0_Loop", 3f).Define("1_GlassKiraKira", 2f).Define("2_Loop", 4f);
            Child<SnowDomeCamera>(layer, "SnowDomeCamera");
        }

        // ---- the room ----

        static void Room()
        {
            var sofa = Add<SofaRandomEvent>("_sofaRandomEvent");
            sofa.transform.position = new Vector3(-3f, -2f, 0f);
            var seat = sofa.gameObject.AddComponent<BoxCollider2D>();
            seat.size = new Vector2(3f, 1.5f);
            New(sofa, ("_upaAkutanCollider", seat), ("AkutanRandomVoices", 3));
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
            events._sofaRandomEvent.SkeletonAnimation.name = "SofaSkeletonAnimation";
            events._frontSpaceRandomEvent.SkeletonAnimation.name = "FrontSpaceSkeletonAnimation";

            // The poster on the wall; hovering it shows a pop-up whose link (below the poster) opens the event page.
            var poster = Add<Poster>("Poster");
            poster.transform.position = new Vector3(6f, 2f, 0f);
            poster.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 2f);
            New(poster);
            var popUp = Serialized.Get<GameObject>(poster, "PopUpObj");
            popUp.AddComponent<Image>();
            var link = Serialized.Get<GameObject>(poster, "PopUpLink");
            link.transform.SetParent(popUp.transform, false);
            link.transform.position = new Vector3(6f, 0.5f, 0f);
            link.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 0.6f);
            link.AddComponent<PosterLink>();

            // The wide-screen offset of the room view: the camera follows its target.
            var control = InScene<HomeCameraControl>();
            if (control != null) control.chaseTarget.AddComponent<HomeCamera>();
        }

        // ---- building blocks ----

        // An object of the scene being built (not yet awake, so FindObjectOfType does not see it).
        static T InScene<T>() where T : Component => UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()
            .Select(go => go.GetComponentInChildren<T>(true)).FirstOrDefault(c => c != null);
    }
}
