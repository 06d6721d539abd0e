/*
 * Runs the shrine-building game from a single scene component. Start loads the saved settings,
 * text, sprites and map data, and initialises the managers in a fixed order. Update turns real
 * elapsed time into fixed 20 ms game steps. Each step goes to the frontmost open window, or else
 * to the update for the current mode. The class also converts between screen, world, game and map
 * coordinates for the isometric grid. It edits the flat mapChips array by putting, removing and
 * sliding objects, and it checks the device clock against a server time when the app regains
 * focus.
 */
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using UniRx.Async;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using KanKikuchi.AudioManager;
using UnityEngine.Profiling;

namespace JinjaW {
  /// <summary>
  /// The one scene component that owns the map array, the zoom state and the frame loop. Start
  /// hands it to the windows and managers through their Init(this) calls, and the public mode
  /// switches below move currentMode between its values.
  /// </summary>
  public sealed class Main : MonoBehaviour {
    /// <summary>
    /// ゲーム本体の部品のリソースを保持するハッシュ。キーに対応するリソースがセットされる
    /// </summary>
    public Dictionary<string, Sprite> rscSprites = new Dictionary<string, Sprite>();
    /// <summary>
    /// MapObjectの部品のリソースを保持するハッシュ。キーに対応するリソースがセットされる
    /// </summary>
    public Dictionary<string, Sprite> mapSprites = new Dictionary<string, Sprite>();

    /// <summary>
    /// ゲームのフレーム時間（秒）
    /// </summary>
    public const float GAME_FRAME_TIME = 0.02f;
    /// <summary>
    /// 自動保存頻度：15秒おきに時間を保存する
    /// </summary>
    public const double SAVE_TIME = 15;
    /// <summary>
    /// 時間差での報酬をもらえる時間：300秒（5分）以上ならば、報酬のチェックをする
    /// </summary>
    public const double ABSENCE_TIME = 300;
    /// <summary>
    /// NTP接続のタイムアウト時間
    /// </summary>
    public const int NTP_TIMEOUT = 5000;
    /// <summary>
    /// NTP接続のLocalPort
    /// </summary>
    public const int NTP_LOCAL_PORT = 23047;
    /// <summary>
    /// 時間差を許容する秒数
    /// </summary>
    public const int ALLOW_SEC = 600;

    /// <summary>
    /// サイズ1の画面サイズ：600
    /// </summary>
    public const int SCREEN_SIZE_1 = 600;
    /// <summary>
    /// サイズ2の画面サイズ：1000
    /// </summary>
    public const int SCREEN_SIZE_2 = 1000;
    /// <summary>
    /// ピクセルパーフェクトのサイズ：12  
    /// ドット数が16の倍数ならば、16. 16の制作者は12
    /// </summary>
    public const int PPU = 12;
    /// <summary>
    /// ズームスピード
    /// </summary>
    public const float ZOOM_SPEED = 0.05f;

    /// <summary>
    /// マップ数
    /// </summary>
    public const int MAX_MAP_NUM = 2;
    /// <summary>
    /// マップサイズ：X軸方向
    /// </summary>
    public const int MAP_SIZE_X = 32;
    /// <summary>
    /// マップサイズ：Y軸方向
    /// </summary>
    public const int MAP_SIZE_Y = 32;
    /// <summary>
    /// マップサイズ：Z軸方向
    /// </summary>
    public const int MAP_SIZE_Z = 40;
    /// <summary>
    /// 1オブジェクトあたりのチップ数：MAX_CHIP_X
    /// </summary>
    public const int MAX_CHIP_X = 4;
    /// <summary>
    /// 1オブジェクトあたりのチップ数：MAX_CHIP_Y
    /// </summary>
    public const int MAX_CHIP_Y = 4;
    /// <summary>
    /// 1オブジェクトあたりのチップ数：MAX_CHIP_Z
    /// </summary>
    public const int MAX_CHIP_Z = 10;
    /// <summary>
    /// オブジェクトの種類：通常オブジェクト
    /// </summary>
    public const int OBJ_NORMAL = 0;
    /// <summary>
    /// オブジェクトの種類：水平面のオブジェクト
    /// </summary>
    public const int OBJ_GROUND = 1;
    /// <summary>
    /// オブジェクトの種類：方眼のオブジェクト
    /// </summary>
    public const int OBJ_RECT = 2;
    /// <summary>
    /// オブジェクトの種類：カーソルのオブジェクト
    /// </summary>
    public const int OBJ_CURSOR = 3;
    /// <summary>
    /// オブジェクトの種類：水のオブジェクト
    /// </summary>
    public const int OBJ_WATER = 4;
    /// <summary>
    /// オブジェクトの種類：滝のオブジェクト
    /// </summary>
    public const int OBJ_WATERFALL = 5;
    /// <summary>
    /// オブジェクトの種類：キャラのオブジェクト
    /// </summary>
    public const int OBJ_CHARA = 6;
    /// <summary>
    /// オブジェクトの種類：入り口のオブジェクト
    /// </summary>
    public const int OBJ_ENTER = 7;
    /// <summary>
    /// オブジェクトの種類：散歩先のオブジェクト
    /// </summary>
    public const int OBJ_SANPO = 8;
    /// <summary>
    /// オブジェクトの種類：重ね合わせられるオブジェクト（透明の正方形）
    /// </summary>
    public const int OBJ_OVERLAP = 9;
    /// <summary>
    /// 重ね合わせられるオブジェクトのワールド座標値、最前面に位置する
    /// </summary>
    public const float OVERLAP_WORLD_Z = 0.00001f;
    /// <summary>
    /// 描画モード：書き込み
    /// </summary>
    public const int DRAW_MODE_WRITE = 0;
    /// <summary>
    /// 描画モード：削除
    /// </summary>
    public const int DRAW_MODE_DELETE = 1;
    /// <summary>
    /// 描画モード：スライド
    /// </summary>
    public const int DRAW_MODE_SLIDE = 2;
    /// <summary>
    /// 描画モード：選択
    /// </summary>
    public const int DRAW_MODE_POINT = 3;
    /// <summary>
    /// プログラムモードのパラメータ：通常
    /// </summary>
    public const int NORMAL_MODE = 0;
    /// <summary>
    /// プログラムモードのパラメータ：チップ選択
    /// </summary>
    public const int SELECT_CHIP_MODE = 1;
    /// <summary>
    /// プログラムモードのパラメータ：ロード中
    /// </summary>
    public const int LOADING_MODE = 2;
    /// <summary>
    /// プログラムモードのパラメータ：地域選択
    /// </summary>
    public const int SELECT_MAP_MODE = 3;
    /// <summary>
    /// プログラムモードのパラメータ：編集モード
    /// </summary>
    public const int EDIT_MODE = 6;
    /// <summary>
    /// プログラムモードのパラメータ：倉庫
    /// </summary>
    public const int STORAGE_MODE = 7;
    /// <summary>
    /// プログラムモードのパラメータ：職員一覧・詳細
    /// </summary>
    public const int STAFF_MODE = 8;
    /// <summary>
    /// プログラムモードのパラメータ：バトル
    /// </summary>
    public const int BATTLE_MODE = 9;

    /// <summary>
    /// 画面表示用のリソースのキー
    /// </summary>
    public const string RSC_DUMMY = "dummy";
    /// <summary>
    /// Keys for the display resources. dummy, btn-upload, btn-reload and the two shop keys are
    /// loaded as single Addressables sprites and stored under the key itself. numL, numS, mainicon
    /// and etcicon name sprite sheets under Resources/imgs; each slice is stored as the key plus
    /// its slice index, such as numL0 and numL1. mo and co are the addresses of the two map-object
    /// atlases.
    /// </summary>
    public const string RSC_MO = "mo";
    public const string RSC_CO = "co";
    public const string RSC_BTN_UPLOAD = "btn-upload";
    public const string RSC_BTN_RELOAD = "btn-reload";
    public const string RSC_NUMBER_L = "numL";
    public const string RSC_NUMBER_S = "numS";
    public const string RSC_MAIN_ICON = "mainicon";
    public const string RSC_ETC_ICON = "etcicon";
    public const string RSC_GOSHINBOKU_SHOP = "goshinbokuShop";
    public const string RSC_OMIKUJIYA_SHOP = "omikujiyaShop";
    public const int LEVEL_ICON_INDEX = 3;
    public const int STONE_ICON_INDEX = 79;

    /// <summary>
    /// HOST：自分のアドレスを環境変数JINJAW_HOSTで指定しましょう（CN_TIME_URLはJINJAW_CN_TIME_URL）
    /// </summary>
    public static readonly string HOST = Environment.GetEnvironmentVariable("JINJAW_HOST") ?? "http://192.168.11.2:3000";
    /// <summary>
    /// Both addresses come from environment variables when the type is first used and fall back to
    /// the literals otherwise. HOST is the base for LoadRemoteSprite and OnClickUploadBtn.
    /// CN_TIME_URL is queried by OnApplicationFocus through GetCnTime.
    /// </summary>
    public static readonly string CN_TIME_URL = Environment.GetEnvironmentVariable("JINJAW_CN_TIME_URL") ?? "http://time.example/make_utcdate.php";

    /// <summary>
    /// 地域選択ウインドウのサイズ：312
    /// </summary>
    const int MAP_SELECTOR_WIDTH = 312;
    /// <summary>
    /// 地域選択ウインドウのサイズ：252
    /// </summary>
    const int MAP_SELECTOR_HEIGHT = 252;

    /// <summary>
    /// チュートリアル用の座標値 X軸 
    /// </summary>
    const int TUTORIAL_POS_X = 23;
    /// <summary>
    /// チュートリアル用の座標値 Y軸 
    /// </summary>
    const int TUTORIAL_POS_Y = 24;
    /// <summary>
    /// チュートリアル用の座標値 Z軸 
    /// </summary>
    const int TUTORIAL_POS_Z = 2;

    /// <summary>
    /// BGMインデックスなし
    /// </summary>
    public const int BGM_INDEX_NONE = 0;
    /// <summary>
    /// BGMインデックス：タイトル、通常
    /// </summary>
    public const int BGM_INDEX_MAIN_1 = 1;
    /// <summary>
    /// BGMインデックス：タイトル、通常
    /// </summary>
    public const int BGM_INDEX_MAIN_2 = 2;
    /// <summary>
    /// BGMインデックス：バトルモード
    /// </summary>
    public const int BGM_INDEX_BATTLE_1 = 3;
    /// <summary>
    /// BGMインデックス：雀
    /// </summary>
    public const int BGM_INDEX_BIRD = 4;

    /// <summary>
    /// SEインデックスなし
    /// </summary>
    public const int SE_INDEX_NONE = 0;
    /// <summary>
    /// SEインデックス：タップ_1
    /// </summary>
    public const int SE_INDEX_TAP_1 = 1;
    /// <summary>
    /// SEインデックス：コイン_1
    /// </summary>
    public const int SE_INDEX_COIN_1 = 2;
    /// <summary>
    /// SEインデックス：祈り_1
    /// </summary>
    public const int SE_INDEX_PRAYER_1 = 3;
    /// <summary>
    /// SEインデックス：ダメージ_1
    /// </summary>
    public const int SE_INDEX_DAMAGE_1 = 4;
    /// <summary>
    /// SEインデックス：レベルアップ_1
    /// </summary>
    public const int SE_INDEX_LEVELUP_1 = 5;
    /// <summary>
    /// SEインデックス：鈴_1
    /// </summary>
    public const int SE_INDEX_BELL_1 = 6;
    /// <summary>
    /// SEインデックス：WIN_1
    /// </summary>
    public const int SE_INDEX_WIN_1 = 7;

    /// <summary>
    /// BGMのインデックス
    /// </summary>
    public static int bgmIndex = BGM_INDEX_BIRD;
    /// <summary>
    /// 前回のBGMのインデックス
    /// </summary>
    public static int preBgmIndex = BGM_INDEX_MAIN_2;
    /// <summary>
    /// BGMのボリューム
    /// </summary>
    public static float bgmVolume = 1f;
    /// <summary>
    /// BGMのリソースのキー
    /// </summary>
    public static string[] bgmKeys = { "", "Sounds/Bgm/main_1", "Sounds/Bgm/main_2", "Sounds/Bgm/battle_1", "Sounds/Bgm/bird_1" };
    /// <summary>
    /// SEのリソースのキー
    /// </summary>
    public static string[] seKeys = { "", "Sounds/Se/tap_1", "Sounds/Se/coin_1", "Sounds/Se/prayer_1", "Sounds/Se/damage_1", "Sounds/Se/lvup_1", "Sounds/Se/bell_1", "Sounds/Se/win_1" };

    /// <summary>
    /// 広告動画の未再生時
    /// </summary>
    public const int MOVIE_STOP = 0;
    /// <summary>
    /// 広告動画の再生中
    /// </summary>
    public const int MOVIE_PLAY = 1;
    /// <summary>
    /// 広告動画の再生中止
    /// </summary>
    public const int MOVIE_CANCEL = 2;
    /// <summary>
    /// 広告動画の再生完了
    /// </summary>
    public const int MOVIE_COMPLETED = 3;
    /// <summary>
    /// 広告動画のユニット：標準
    /// </summary>
    public const int AD_UNIT_RETURN = 0;
    /// <summary>
    /// 広告動画のユニット：鳳凰
    /// </summary>
    public const int AD_UNIT_HOOH = 1;
    /// <summary>
    /// 広告動画の再生状態。MOVIE_STOP:再生していない状態, MOVIE_COMPLETED:視聴完了
    /// </summary>
    public static int adMovieState = MOVIE_STOP;

    /// <summary>
    /// Scene references set in the inspector. Start passes this component to each window and
    /// manager, and the methods here touch loadingText, mainCamera, rectc, moPrefab, mapSelector
    /// and the tap-panel controls directly.
    /// </summary>
    public Canvas canvas;
    /// <summary>
    /// Written by SetDebugText.
    /// </summary>
    public Text debugText;
    /// <summary>
    /// Used by both SetLoadingText overloads, which return early when this is unassigned;
    /// LoadMapSprites enables it during loading and disables it afterwards.
    /// </summary>
    public Text loadingText;

    /// <summary>
    /// Must carry a PixelPerfectCamera component, because SetPPCResolution and SetScale fetch it on
    /// every call. Its z stays at -10 through ResetCamera and SetCamera, and drag moves keep the
    /// current z.
    /// </summary>
    public GameObject mainCamera;
    /// <summary>
    /// The map cursor object. MoveRectCursor repositions it every step, and ChangeRectCursorColor
    /// tints it for the current draw mode.
    /// </summary>
    public GameObject rectc;
    /// <summary>
    /// Template for map-object chips. PutMapObject assigns the chip sprite to this prefab's
    /// SpriteRenderer and then instantiates a copy, so the clone carries that sprite.
    /// </summary>
    public GameObject moPrefab;
    public GameObject coPrefab;
    public GameObject rectPrefab;
    public GameObject chipSelector;
    public GameObject platePrefab;
    public GameObject selectorPrefab;
    public GameObject chipTextPrefab;
    public GameObject uploadBtnPrefab;
    public GameObject reloadBtnPrefab;

    /// <summary>
    /// Root of the map picker. InitMapSelector fills it with 20 numbered plates, StartSelectMapMode
    /// shows it, and EndSelectMapMode or OnClickMapNumber hides it.
    /// </summary>
    public GameObject mapSelector;
    /// <summary>
    /// Prefabs for each picker plate and its number label; the label is named map_number_N so that
    /// GameObject.Find can recolour it later.
    /// </summary>
    public GameObject mapNumberPlatePrefab;
    public GameObject mapNumberTextPrefab;

    public GameObject blockPlate;
    public GameObject messagePlate;
    public Text messageText;
    public GameObject messageBtn1;
    public Text messageBtn1Text;
    public GameObject messageBtn2;
    public Text messageBtn2Text;
    public GameObject savePlate;
    public Text saveText;
    public GameObject presentPlate;

    public GameObject numberPrefab;
    public GameObject iconPrefab;

    public GameObject uioPrefab;
    public GameObject statusParts;
    public GameObject leftParts;
    public GameObject rightParts;
    public GameObject levelPanel;
    public GameObject powerPanel;
    public GameObject coinPanel;
    public GameObject prayerPanel;
    public GameObject orbPanel;
    public GameObject diamondPanel;
    public GameObject hammerPanel;
    public GameObject stonePanel;
    public GameObject storageParts;
    public GameObject storageViewBack;
    public GameObject storageView0;
    public GameObject storageView1;
    public GameObject storageView2;
    public GameObject storageView3;
    public GameObject storageView4;
    public GameObject storageTab0;
    public GameObject storageTab1;
    public GameObject storageTab2;
    public GameObject storageTab3;
    public GameObject storageTab4;
    public GameObject editRightUpParts;
    public GameObject editRightParts;
    public GameObject editLeftParts;
    public GameObject editOpParts;
    public GameObject editDeleteBtnIcon;
    public GameObject waterBtnIcon;
    public GameObject centerParts;
    /// <summary>
    /// Controls of the tapped-object panel. NormalModeUpdate and BattleModeUpdate turn them on or
    /// off and set their local x positions according to what was tapped.
    /// </summary>
    public GameObject maxPanel;
    public GameObject opLevelPanel;
    public GameObject infoBtn;
    public GameObject moveBtn;
    public GameObject walkBtn;
    public GameObject levelUpBtn;
    public GameObject levelUpMaxIcon;
    public GameObject levelUpTypeIcon;
    public GameObject messageRscIcon;

    public GameObject shopParts;
    public GameObject shopViewBack;
    public GameObject shopView;
    public GameObject shopBlockPlate;

    public GameObject staffListParts;
    public GameObject staffListViewBack;
    public GameObject staffListView;
    /// <summary>
    /// Shown by StartStaffMode and hidden by EndStaffMode.
    /// </summary>
    public GameObject staffListBlockPlate;
    public GameObject staffListPlatePrefab;
    public GameObject staffListBtn1Prefab;
    public GameObject staffListBtn2Prefab;
    public GameObject plateTextPrefab;
    public GameObject staffPlate;
    public GameObject staffBlockPlate;
    public GameObject cmnPlate1Prefab;
    public GameObject cmnPlate2Prefab;
    public GameObject cmnPlate3Prefab;
    public GameObject cmnPlate4Prefab;
    public GameObject cmnPlate5Prefab;
    public GameObject cmnPlate6Prefab;
    public GameObject cmnPlate7Prefab;
    public GameObject plateTextLPrefab;
    public GameObject smallPlate;
    public GameObject smallBlockPlate;
    public GameObject smallPlateText;
    public GameObject buildingPlate;
    public GameObject buildingBlockPlate;
    public GameObject etcPlate;
    public GameObject etcBlockPlate;

    public GameObject battleRightUpParts;
    public GameObject enemyLifeBar;
    public GameObject battleRightParts;
    public Text speedBtnText;
    /// <summary>
    /// Hidden again by EndBattleMode.
    /// </summary>
    public GameObject battleLevelUpPlate;

    public GameObject genePlate;
    public GameObject geneBlockPlate;
    public GameObject geneCenterPreParts;
    public GameObject geneBottomPreParts;
    public GameObject geneResult;
    public GameObject geneBottomResultParts;
    public Text geneCenterText;
    public Text geneHelp1Text;
    public Text geneHelp2Text;
    public GameObject geneBtn1;
    public Text geneBtn1Text;
    public GameObject geneBtn2;
    public Text geneBtn2Text;
    public GameObject geneBtn3;
    public Text geneBtn3Text;
    public GameObject geneBtn4;
    public Text geneBtn4Text;

    public GameObject geneEffect1; // 遺伝子エフェクト

    public GameObject flashPlate; // フラッシュプレート

    public GameObject absencePlate;
    public Text absenceText1;
    public Text absenceText2;
    public GameObject absencePreParts;
    public GameObject absenceResultParts;
    public GameObject absenceBtn1;
    public Text absenceBtn1Text;
    public GameObject absenceBtn2;
    public Text absenceBtn2Text;
    public GameObject absenceBtn3;
    public Text absenceBtn3Text;

    public GameObject dailyPlate;
    public Text dailyText1;
    public Text dailyText2;
    public GameObject dailyBtn;
    public Text dailyBtnText;
    /// <summary>
    /// Red-dot badge; NormalModeUpdate shows it whenever the last daily-bonus date is not today's
    /// UTC date.
    /// </summary>
    public GameObject dailyBonusBtnR;

    public GameObject hoohPlate;
    public Text hoohText1;
    public Text hoohText2;
    public GameObject hoohPreParts;
    public GameObject hoohResultParts;
    public GameObject hoohBtn1;
    public Text hoohBtn1Text;
    public GameObject hoohBtn2;
    public Text hoohBtn2Text;
    public GameObject hoohBtn3;
    public Text hoohBtn3Text;
    /// <summary>
    /// Red-dot badge; NormalModeUpdate shows it while HoohWindow.GetHoohWait() returns 0.
    /// </summary>
    public GameObject presentBoxBtnR;

    public GameObject eventBtn;
    /// <summary>
    /// Red-dot badge; NormalModeUpdate shows it at shrine level 80 or above when the two event
    /// ticket counts add up to more than zero.
    /// </summary>
    public GameObject eventBtnR;
    public GameObject eventSelectBlockPlate;
    public GameObject eventSelectPlate;
    public Text eventSelectText1;
    public Text eventSelectText2;
    public GameObject eventSelectBtn1;
    public Text eventSelectBtn1Text;
    /// <summary>
    /// Its text is reset to text 309 when the daily event ticket is refilled.
    /// </summary>
    public GameObject eventSelectBtn2;
    public Text eventSelectBtn2Text;

    public GameObject configPlate;
    public GameObject configBlockPlate;
    public Text configPowerText;
    public Text configCoinText;
    public Text configPrayerText;
    public GameObject configMapBtn1;
    public Text configMapBtn1Title;
    public Text configMapBtn1Text;
    public GameObject configMapBtn2;
    public Text configMapBtn2Title;
    public Text configMapBtn2Text;

    public GameObject configSubBtn1;
    public Text configSubBtn1Text;
    public GameObject configSubBtn2;
    public Text configSubBtn2Text;
    public GameObject configSubBtn3;
    public Text configSubBtn3Text;
    public GameObject configSubBtn4;
    public Text configSubBtn4Text;
    public GameObject configSubBtn5;
    public Text configSubBtn5Text;
    public GameObject configShopBtn;
    public Text configShopBtnText;
    public GameObject configPolicyBtn;
    public Text configPolicyBtnText;

    public GameObject configEtcSubBtn1;
    public Text configEtcSubBtn1Text;
    public GameObject configEtcSubBtn2;
    public Text configEtcSubBtn2Text;
    public GameObject configEtcSubBtn3;
    public Text configEtcSubBtn3Text;
    public GameObject configEtcSubBtn4;
    public Text configEtcSubBtn4Text;
    public GameObject configEtcSubBtn5;
    public Text configEtcSubBtn5Text;
    public GameObject configEtcSubBtn6;
    public Text configEtcSubBtn6Text;

    public Text configTitleVersionText;

    public GameObject configInitMapBtn1;
    public GameObject configInitMapBtn2;
    public Text configInitMapBtn1Text;
    public Text configInitMapBtn2Text;
    public GameObject shopPlate1Prefab;
    public GameObject shopPlate2Prefab;
    public GameObject shopBtnPrefab;

    public GameObject restoreBtn;
    public Text restoreBtnText;
    public GameObject oddsBtn;
    public Text oddsBtnText;

    public GameObject tutorialArrow1;
    public GameObject tutorialArrow2;
    public GameObject tutorialArrow3;
    public GameObject tutorialArrow4;

    public GameObject creditParts;
    public GameObject creditViewBack;
    public GameObject creditView;
    public GameObject creditBlockPlate;

    public GameObject configEtcPlate;
    public GameObject configEtcBlockPlate;

    public GameObject configSoundPlate;
    public GameObject configSoundBlockPlate;
    public GameObject configBgmDecBtn;
    public GameObject configBgmIncBtn;
    public GameObject configSeDecBtn;
    public GameObject configSeIncBtn;
    public Text configSeText;
    public Text configSeNumText;
    public Text configBgmText;
    public Text configBgmNumText;

    public GameObject errorPlate;
    public Text errorText;

    public GameObject configEtcLangBtn1;
    public GameObject configEtcLangBtn2;
    public GameObject configEtcLangBtn3;
    public GameObject configEtcLangBtn4;
    public GameObject configEtcLangBtn5;
    public GameObject configEtcLangBtn6;

    public GameObject configSpeedPlate;
    public GameObject configSpeedBlockPlate;
    public GameObject configSpeedSubBtn1;
    public Text configSpeedSubBtn1Text;
    public GameObject configSpeedSubBtn2;
    public Text configSpeedSubBtn2Text;
    public GameObject configSpeedSubBtn3;
    public Text configSpeedSubBtn3Text;
    public GameObject configSpeedSubBtn4;
    public Text configSpeedSubBtn4Text;

    public GameObject newBtn;
    public Text newBtnText;

    /// <summary>
    /// Cells per height layer (32 × 32 = 1024) and cells in the whole map (1024 × 40 = 40960). A
    /// cell's index is x + y·32 + z·1024.
    /// </summary>
    const int MAP_SIZE = MAP_SIZE_X * MAP_SIZE_Y;
    const int MAP_SIZE_3 = MAP_SIZE_X * MAP_SIZE_Y * MAP_SIZE_Z;

    /// <summary>
    /// trueならばキャラの動きを止める
    /// </summary>
    public bool isCharaStop;
    /// <summary>
    /// ゲームの速度（繰り返し回数）
    /// </summary>
    public int gameSpeed;
    /// <summary>
    /// バトルモードのゲーム速度（繰り返し回数を変えて実装）
    /// </summary>
    public int battleSpeed;

    /// <summary>
    /// Count of fixed game steps since Start; here it only appears in the edit-mode key logs.
    /// </summary>
    long gameFrame = 0;

    /// <summary>
    /// Reset together with repeatNumTmp each time Update sees that half a second of real time has
    /// passed.
    /// </summary>
    int frameCount = 0;
    /// <summary>
    /// 前回のゲームフレームの時刻
    /// </summary>
    float preTime = 0;
    /// <summary>
    /// ゲームの実時間。20ミリ秒以上ならば、GAME_FRAME_TIMEを20ミリ秒としてフレームを進める
    /// </summary>
    float frameTime = 0;
    /// <summary>
    /// 前回キーを押した時刻
    /// </summary>
    float preKeyDownTime = 0;
    /// <summary>
    /// アプリが起動してから、ここまでゲーム時間が経過したという値。ゲームフレーム数からではない
    /// </summary>
    public double ssTime = 0;
    /// <summary>
    /// Copies of ssTime and the UTC clock taken when a battle starts. EndBattleMode uses them to
    /// set ssTime to the start value plus the real seconds elapsed.
    /// </summary>
    public double ssBattleTime = 0;
    public DateTime battleDateTime;

    /// <summary>
    /// Number of game steps run since the last half-second reset in Update.
    /// </summary>
    int repeatNumTmp = 0;

    /// <summary>
    /// scale is the current zoom factor applied to PPU, and scaleTo is the target it eases toward
    /// each step. Zoom input halves or doubles scaleTo only while scale has reached it, and only
    /// within the scaleMin to scaleMax bounds set by InitScale.
    /// </summary>
    float scale;
    float scaleTo;
    float scaleMin;
    float scaleMax;

    /// <summary>
    /// 前回の画面の幅
    /// </summary>
    int preW = 0;
    /// <summary>
    /// 前回の画面の高さ
    /// </summary>
    int preH = 0;

    /// <summary>
    /// 編集の基準となる高さ（Z軸）
    /// </summary>
    public int baseZ;
    /// <summary>
    /// プログラムモード
    /// </summary>
    public int currentMode;
    /// <summary>
    /// 描画モード
    /// </summary>
    public int currentDrawMode;
    /// <summary>
    /// Set to true in Start.
    /// </summary>
    bool currentDebugTextDisp;
    /// <summary>
    /// ドラッグ開始時のカメラの座標
    /// </summary>
    Vector3 cameraStartPos;
    /// <summary>
    /// カーソルのマップ座標
    /// </summary>
    Vector3 cursorMapPos;
    /// <summary>
    /// The loaded map as a flat array of MAP_SIZE_3 cells, indexed x + y·32 + z·1024. Every cell
    /// covered by a multi-chip object refers to the same MapObject and stores its offsets cx, cy,
    /// cz from the object's origin cell. RemoveMapObject uses those offsets to find the origin.
    /// </summary>
    public MapChip[] mapChips;
    /// <summary>
    /// Edit-mode placement state. selectedMapObject is what a write tap places, and
    /// selectedMapObjectAnim is the animation frame whose sprites it uses. selectedStorageInfo is
    /// set while the object is being taken from storage and cleared once it is placed.
    /// </summary>
    public MapObject selectedMapObject;
    public byte selectedMapObjectAnim;
    /// <summary>
    /// Non-null means the next successful write tap takes a new object out of storage rather than
    /// moving one that is already on the map.
    /// </summary>
    public StorageInfo selectedStorageInfo;
    public TapObjectInfo tapObjectInfo;
    /// <summary>
    /// Level and maximum level given to a building placed from storage. InitPutLevel sets them from
    /// the storage stack, and a delete tap sets them when the removed building has the same number
    /// as the selected storage entry.
    /// </summary>
    public int putLevel;
    public int putMaxLevel;
    /// <summary>
    /// Set during a building tap when the held coin or prayer is below the level-up cost. Later
    /// steps re-check the cost and redraw it once the player can afford it.
    /// </summary>
    public bool isLevelUpShort;
    /// <summary>
    /// Set when a write tap happens during tutorial steps 14 or 15.
    /// </summary>
    public bool isTutorialPutDone;
    /// <summary>
    /// Index of the cell where the selected object was last placed, or -1 when there is none. Write
    /// mode removes the object from here before placing it at the cursor, and SlideMap shifts this
    /// index along with the map.
    /// </summary>
    public int selectedMapChipIndex = -1;

    /// <summary>
    /// Awake runs before Start, so both audio managers already exist when Start sets their base
    /// volumes.
    /// </summary>
    private void Awake() {
      gameObject.AddComponent<BGMManager>();
      gameObject.AddComponent<SEManager>();
    }

    /// <summary>
    /// Loading order matters in this method. Flags come first because the language, battle speed
    /// and volumes read them. The dummy resource sprite must be loaded before LoadMapSprites, which
    /// falls back to it. mapChips must be allocated before the saved map is read into it, and
    /// MapRect is initialised only after the map exists. Any exception is logged and rethrown.
    /// </summary>
    async void Start() {
      Debug.Log("start!");
      try {
        // Seeds with the millisecond part of the clock, so there are only 1000 possible seeds.
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);
        await FlagManager.LoadFromLocal();
        // The text language comes from the flags just loaded, so the loading text below is already
        // localised.
        TextManager.Init(FlagManager.GetLang());
        ExceptionHandler.Init(this);

        Terminate.Init(this);

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        isCharaStop = false;
        gameSpeed = 1;
        // The saved speed index selects the battle step multiplier, which StartBattleMode later
        // copies into gameSpeed.
        battleSpeed = BattleManager.battleSpeeds[FlagManager.GetBattleSpeedIndex()];
        gameFrame = 0;

        frameCount = 0;
        preTime = 0;
        frameTime = 0;
        preKeyDownTime = 0;
        ssTime = 0;
        ssBattleTime = ssTime;
        // Sets the battle clock now so EndBattleMode always has a defined start value.
        battleDateTime = DateTime.UtcNow;

        // Records the starting size so the first Update step does not treat it as a resize and
        // re-run UiManager.Init.
        preW = Screen.width;
        preH = Screen.height;

        InputManager.Init();
        // InitScale sets the zoom target while scale starts at 1, so the view eases toward the
        // target during the first steps.
        InitScale();
        SetPPCResolution();

        ResetCamera();

        UiManager.Init(this);

        MessageWindow.Init(this);
        SavePlate.Init(this);

        SmallWindow.Init(this);
        StaffWindow.Init(this);
        BuildingWindow.Init(this);
        EtcWindow.Init(this);
        GeneWindow.Init(this);
        AbsenceWindow.Init(this);
        DailyWindow.Init(this);
        HoohWindow.Init(this);
        EventSelectWindow.Init(this);
        ConfigWindow.Init(this);
        ConfigEtcWindow.Init(this);
        ConfigSoundWindow.Init(this);
        ConfigSpeedWindow.Init(this);
        ShrineManager.Init(this);

        // 最初はLoadingMode
        currentMode = LOADING_MODE;

        currentDebugTextDisp = true;

        Grade.Init();

        SetLoadingText(TextManager.Get(38)); // "Loading ..."

        // Maps the stored volume setting onto a base volume with the scale reversed. A stored 0
        // gives full volume and 9 gives silence; for example, a stored 3 gives (9 − 3) / 9 ≈ 0.67.
        BGMManager.Instance.ChangeBaseVolume(1f * (9 - FlagManager.GetBgmVol()) / 9);
        SEManager.Instance.ChangeBaseVolume(1f * (9 - FlagManager.GetSeVol()) / 9);

        TutorialManager.Init(this);

        await TimeManager.LoadFromLocal();
        await BaseInfoManager.LoadFromLocal();
        // A map number of 0 means none has been chosen yet, so the first map is used.
        if (BaseInfoManager.mapNumber == 0) {
          BaseInfoManager.mapNumber = 1;
        }
        // On a first run (tutorial step 0 at shrine level 1), the initial map, building and
        // storage files are written out before the managers below read them from local storage.
        if (FlagManager.GetTutorialStep() == 0 && BaseInfoManager.jinjaLv == 1) {
          await MakeFirstMapAndStorage();
        }

        // Editing starts at height 2, which MapRect.Init receives below.
        baseZ = 2;

        // LoadMapSprites falls back to rscSprites[RSC_DUMMY] and adds it as well, so the resource
        // sprites must be loaded first.
        await LoadRscSprites(rscSprites);
        await LoadMapSprites(mapSprites);
        AnimationManager.SetSprites(mapSprites);

        LabelManager.Init(this);

        WorkerManager.Init(this);
        await WorkerManager.LoadFromLocal();

        await StaffManager.Init(this);

        await ShopManager.Init(this);
        CreditWindow.Init(this);

        UiManager.InitUiParts();

        PutBuildingManager.Init(this);

        await StorageInfoManager.Init();
        StorageStackManager.Init();
        MapManager.Init(this);

        WaterManager.Init();
        RouteManager.Init();

        EnterManager.Init(this);
        SanpoManager.Init(this);
        SuijinkyoManager.Init(this);

        mapChips = new MapChip[MAP_SIZE_3];

        // Fills the freshly allocated mapChips with the saved layout of the current map number.
        await MapManager.LoadMapFromLocal(mapChips, BaseInfoManager.mapNumber);
        await MapRect.Init(this, baseZ);
        // Leaves LOADING_MODE only after the map and its rects exist. While loading, Update skips
        // the save, absence and BGM block, and the mode dispatch calls the empty
        // LoadingModeUpdate.
        currentMode = NORMAL_MODE;
        currentDrawMode = DRAW_MODE_WRITE;

        // Each setter is passed the value it already holds, so the loaded values go through the
        // setters once after startup.
        BaseInfoManager.SetLevel(BaseInfoManager.jinjaLv);
        BaseInfoManager.SetCoin(BaseInfoManager.coin);
        BaseInfoManager.SetPrayer(BaseInfoManager.prayer);
        BaseInfoManager.SetOrb(BaseInfoManager.orb);
        BaseInfoManager.SetDiamond(BaseInfoManager.diamond);
        BaseInfoManager.SetWorker(WorkerManager.GetWorkerNum());
        BaseInfoManager.SetWorkerMax(WorkerManager.GetMaxWorkerNum());
        FlagManager.SetStone(FlagManager.GetStone());

        await StorageManager.Init(this);

        // Builds the map picker plates once; StartSelectMapMode and OnClickMapNumber later look up
        // their labels by name.
        InitMapSelector(mapSelector);

        await StaffManager.UnlockByJinjaLevel(BaseInfoManager.jinjaLv);

        // Shows the normal-mode UI and computes routes for the loaded map.
        StartNormalMode();
      } catch (Exception e) {
        // The exception is logged here and then thrown again, so the failure is not swallowed.
        Debug.Log(e);
        throw e;
      }
    }

    /// <summary>
    /// Converts real time into fixed GAME_FRAME_TIME steps. Delta time is accumulated, capped at 4
    /// s per frame, and nothing runs until at least 0.02 s has built up. The remainder is carried
    /// into the next frame. For example, 0.065 s accumulated gives 3 steps with 0.005 s carried
    /// over. ssTime grows by 0.02 on every step, so it follows the number of steps and not the wall
    /// clock.
    /// </summary>
    async void Update() {
      if (ExceptionHandler.isError) {
        return;
      }

      // ゲームの経過時間取得
      InputManager.ReadInput(Time.time, Time.deltaTime);

      // テスト
      frameCount++;
      // Every half second of real time the counters for the debug display are reset. A
      // non-positive interval is replaced by 1, which forces a reset at once, for example on the
      // first frame when preTime is still 0.
      float realtimeSinceStartup = Time.realtimeSinceStartup;
      float sec = realtimeSinceStartup - preTime;
      if (sec <= 0) {
        sec = 1;
      }
      if (0.5f <= sec) {
        frameCount = 0;
        preTime = realtimeSinceStartup;
        repeatNumTmp = 0;
      }

      // 20ミリ秒に満たない場合時間を返す
      frameTime = frameTime + ((Time.deltaTime <= 4) ? Time.deltaTime : 4); // 時間差が大きすぎると、繰り返し回数が膨大になってハングったようになるのを防ぐ
      // Below one game step nothing runs, and the accumulated time waits for the next frame.
      if (frameTime < GAME_FRAME_TIME) {
        return;
      }
      // BaseInfoManager.checksumが0ならば、チェックデータ異常なので、何も動かさない
      if (BaseInfoManager.checksum == 0) {
        return;
      }

      // The clock checks and background music run once per rendered frame, not once per game step.
      if (currentMode != LOADING_MODE) {
        // Saves the time every SAVE_TIME seconds. When the gap since the saved time is
        // ABSENCE_TIME or more, the away reward for that gap is shown first. For example,
        // returning after 20 minutes gives a gap of 1200 s, the window shows the coin and prayer
        // for 1200 s, and then lastTime becomes now, so the reward is offered once per gap.
        DateTime now = DateTime.UtcNow;
        TimeSpan diff = now.Subtract(BaseInfoManager.lastTime);
        double sec2 = diff.TotalSeconds;
        if (sec2 >= SAVE_TIME) {
          if (sec2 >= ABSENCE_TIME) {
            int coin = MaterialManager.GetAbsenceCoin(sec2);
            int prayer = MaterialManager.GetAbsencePrayer(sec2);
            AbsenceWindow.Disp(coin, prayer);
          }
          SaveTime(now);
        }

        // BGM再生
        if (!BGMManager.Instance.IsPlaying()) {
          // A new track starts only when the previous one has finished, which produces the
          // alternation below.
          float fadeTime = 0;

          // After the bird track, a shrine above level 1 plays whichever main track did not play
          // last, and after any main track the bird track returns. Starting from the initial
          // values, the order is bird, main_1, bird, main_2, bird, main_1 and so on. At level 1
          // the bird track repeats.
          if (bgmIndex == BGM_INDEX_BIRD && BaseInfoManager.jinjaLv != 1) {
            if (preBgmIndex == BGM_INDEX_MAIN_1) {
              bgmIndex = BGM_INDEX_MAIN_2;
            } else {
              bgmIndex = BGM_INDEX_MAIN_1;
            }
            preBgmIndex = bgmIndex;
          } else {
            bgmIndex = BGM_INDEX_BIRD;
          }

          // bgmKeys is indexed by the BGM_INDEX constants, and slot 0 holds an empty key for
          // BGM_INDEX_NONE.
          BGMManager.Instance.Play(bgmKeys[bgmIndex], 1, fadeTime, 1);
        }
      }

      // nextFrameTime is the fraction of a step left over, and repeatNum is the whole number of
      // steps, truncated. From here on frameTime holds exactly one step length, which is what each
      // step below receives.
      float nextFrameTime = frameTime % GAME_FRAME_TIME;
      int repeatNum = (int)(frameTime / GAME_FRAME_TIME);
      frameTime = GAME_FRAME_TIME;

      // ゲームスピードによる調整
      repeatNum = repeatNum + gameSpeed - 1;
      // gameSpeed adds gameSpeed − 1 extra steps per rendered frame instead of multiplying the
      // count. For example, with one step due and gameSpeed 3, three steps run.
      for (int repeat = 0; repeat < repeatNum; repeat++) {
        // ゲームフレームのカウント
        gameFrame++;
        // ssTime advances by one step length per step, extra speed steps included.
        ssTime = ssTime + frameTime;

        // 画面サイズが変更された場合の処理
        if (preW != Screen.width || preH != Screen.height) {
          // A resize is checked on every step. It resets the pixel-perfect resolution and rebuilds
          // the UI layout for the new size.
          preW = Screen.width;
          preH = Screen.height;
          SetPPCResolution();
          UiManager.Init(this);
        }

        // The save plate advances regardless of which window has focus.
        if (SavePlate.state != UiManager.STATE_OPENING) {
          SavePlate.Update(frameTime);
        }

        // The chain below gives exclusive focus in the listed order. The first window whose state
        // differs from STATE_OPENING receives the step, and every later window and the mode update
        // are skipped. The mode update runs only when every window listed equals STATE_OPENING.
        // While the message window has focus, the shop is also advanced.
        if (MessageWindow.state != UiManager.STATE_OPENING) {
          // メッセージ処理
          MessageWindow.Update(frameTime);
          if (ShopManager.state != UiManager.STATE_OPENING) {
            ShopManager.Update(frameTime);
          }
        } else if (SmallWindow.state != UiManager.STATE_OPENING) {
          SmallWindow.Update(frameTime);
        } else if (EtcWindow.state != UiManager.STATE_OPENING) {
          EtcWindow.Update(frameTime);
        } else if (StaffWindow.state != UiManager.STATE_OPENING) {
          StaffWindow.Update(frameTime);
        } else if (BuildingWindow.state != UiManager.STATE_OPENING) {
          BuildingWindow.Update(frameTime);
        } else if (ShopManager.state != UiManager.STATE_OPENING) {
          ShopManager.Update(frameTime);
        } else if (GeneWindow.state != UiManager.STATE_OPENING) {
          GeneWindow.Update(frameTime);
        } else if (AbsenceWindow.state != UiManager.STATE_OPENING) {
          AbsenceWindow.Update(frameTime);
        } else if (HoohWindow.state != UiManager.STATE_OPENING) {
          HoohWindow.Update(frameTime);
        } else if (DailyWindow.state != UiManager.STATE_OPENING) {
          DailyWindow.Update(frameTime);
        } else if (EventSelectWindow.state != UiManager.STATE_OPENING) {
          EventSelectWindow.Update(frameTime);
        } else if (ConfigWindow.state != UiManager.STATE_OPENING) {
          // The config window brings its credit, etc and sound sub-windows along in the same step.
          ConfigWindow.Update(frameTime);
          if (CreditWindow.state != UiManager.STATE_OPENING) {
            CreditWindow.Update(frameTime);
          }
          if (ConfigEtcWindow.state != UiManager.STATE_OPENING) {
            ConfigEtcWindow.Update(frameTime);
          }
          if (ConfigSoundWindow.state != UiManager.STATE_OPENING) {
            ConfigSoundWindow.Update(frameTime);
          }
        } else if (currentMode == NORMAL_MODE) {
          // The mode updates are awaited in turn inside the step loop, so a later step starts only
          // after the earlier step's awaited work completes.
          await NormalModeUpdate(frameTime);
        } else if (currentMode == EDIT_MODE) {
          await EditModeUpdate(frameTime);
        } else if (currentMode == SELECT_CHIP_MODE) {
          SelectChipModeUpdate(frameTime);
        } else if (currentMode == SELECT_MAP_MODE) {
          SelectMapModeUpdate();
        } else if (currentMode == LOADING_MODE) {
          LoadingModeUpdate();
        } else if (currentMode == STORAGE_MODE) {
          StorageModeUpdate(frameTime);
        } else if (currentMode == STAFF_MODE) {
          await StaffModeUpdate(frameTime);
        } else if (currentMode == BATTLE_MODE) {
          // During a battle, the speed settings window takes the step instead of the battle while
          // it is not STATE_OPENING.
          if (ConfigSpeedWindow.state != UiManager.STATE_OPENING) {
            ConfigSpeedWindow.Update(frameTime);
          } else {
            await BattleModeUpdate(frameTime);
          }
        }
        // Animations advance on every step whatever the mode or focused window.
        AnimationManager.Update(frameTime);

        // ズーム
        if (scale != scaleTo) {
          // Eases the zoom by 5% of the current scale per step and clamps at the target. Going
          // from 1 to 2 takes 15 steps, because 1.05^14 ≈ 1.98 and the 15th step overshoots and is
          // clamped to 2.
          if (scale < scaleTo) {
            scale += ZOOM_SPEED * scale;
            if (scale > scaleTo) {
              scale = scaleTo;
            }
          } else if (scale > scaleTo) {
            scale -= ZOOM_SPEED * scale;
            if (scale < scaleTo) {
              scale = scaleTo;
            }
          }
          SetScale(scale);
        }

        // Inputs are cleared after each step, so a tap is handled by the first step of the frame
        // and the extra catch-up or speed steps see no input.
        InputManager.ClearInputs();
      }
      // The leftover fraction becomes the start of the next frame's accumulation.
      frameTime = nextFrameTime;

      // Adds up the steps run since the last half-second reset.
      repeatNumTmp += repeatNum;
    }

    /// <summary>
    /// One normal-mode step. It first checks the daily resets and red-dot badges, then handles zoom
    /// and drag or tap input. A tap fills the object panel and stores what was tapped in
    /// tapObjectInfo. The step then re-checks a short level-up cost, advances the world managers
    /// and ends with a checked save. A pending gene level skips everything else for the step.
    /// </summary>
    async UniTask NormalModeUpdate(float dTime) {
      // If the stored key time is ahead of Time.time, it is reset so later comparisons do not go
      // negative.
      if (Time.time < preKeyDownTime) {
        preKeyDownTime = 0;
      }

      // While a gene level is pending, the gene window is shown and the rest of the step,
      // including the manager updates and the save, is skipped.
      if (BaseInfoManager.geneLevel != 0) {
        int geneEventNumber = FlagManager.GetGeneEventNumber();
        int dropKind = GeneManager.GetDropKind(BaseInfoManager.geneLevel, geneEventNumber);
        GeneWindow.Disp(GeneManager.GetHelp1Str(BaseInfoManager.geneLevel, geneEventNumber), GeneManager.GetHelp2Str(dropKind, BaseInfoManager.geneLevel));
        return;
      }

      // LastDailyTime が昨日以前の場合は、赤丸を表示
      if (BaseInfoManager.lastDailyTime.Date != DateTime.UtcNow.Date) { // 1日毎にリセットする（月日の同じ日に戻っても見逃さないよう、年月も見る）
        // The badge is only toggled when its state has to change.
        if (!dailyBonusBtnR.activeSelf) {
          dailyBonusBtnR.SetActive(true);
        }
      } else {
        if (dailyBonusBtnR.activeSelf) {
          dailyBonusBtnR.SetActive(false);
        }
      }

      // TimeManager.GetLastHooh() が昨日以前の場合は、回数を0クリア
      if (TimeManager.GetLastHooh().Date != DateTime.UtcNow.Date) { // 1日毎にリセットする（月日の同じ日に戻っても見逃さないよう、年月も見る）

        Debug.Log("TimeManager.GetLastHooh().Day = " + TimeManager.GetLastHooh().Day);
        Debug.Log("DateTime.UtcNow.Day = " + DateTime.UtcNow.Day);

        // Stamps today's date first so the reset runs once per UTC day. It then zeroes the daily
        // count, and both are saved at once.
        TimeManager.SetLastHooh(DateTime.UtcNow);
        TimeManager.CheckAndSaveSync();
        FlagManager.SetHoohCount(0);
        FlagManager.CheckAndSaveSync();
      }

      // A wait of 0 is what marks the present box as ready.
      if (HoohWindow.GetHoohWait() == 0) {
        if (!presentBoxBtnR.activeSelf) {
          presentBoxBtnR.SetActive(true);
        }
      } else {
        if (presentBoxBtnR.activeSelf) {
          presentBoxBtnR.SetActive(false);
        }
      }

      // TimeManager.GetLastEventTicket() が昨日以前の場合は、チケットを補充し、動画の回数を0クリア
      if (TimeManager.GetLastEventTicket().Date != DateTime.UtcNow.Date) { // 1日毎にリセットする（月日の同じ日に戻っても見逃さないよう、年月も見る）
        // Once per UTC day the free event ticket is set to 1, the movie count is reset and the
        // event button label is restored, with the date saved first so this does not repeat.
        TimeManager.SetLastEventTicket(DateTime.UtcNow);
        TimeManager.CheckAndSaveSync();
        FlagManager.SetEventTicketF(1);
        FlagManager.SetEventMovieCount(0);
        eventSelectBtn1Text.text = TextManager.Get(309);
        FlagManager.CheckAndSaveSync();
      }
      // The event badge counts both ticket kinds, but only from shrine level 80.
      if (BaseInfoManager.jinjaLv >= 80 && (FlagManager.GetEventTicketF() + FlagManager.GetEventTicketM()) > 0) {
        if (!eventBtnR.activeSelf) {
          eventBtnR.SetActive(true);
        }
      } else {
        if (eventBtnR.activeSelf) {
          eventBtnR.SetActive(false);
        }
      }

      // The tutorial and the review prompt get a chance to act on every normal step.
      TutorialManager.Update(dTime);
      ReviewManager.AskReview();

      // Zoom input is read only after scale has reached scaleTo, so one gesture changes the target
      // once. Swipe up or pinch out halves the target, which lowers the pixels per unit and shows
      // more map. Swipe down or pinch in doubles it. For example, a target of 2 with scaleMin 1
      // becomes 1, and a further halving is refused.
      if (scaleTo == scale) {
        if (InputManager.Check(InputManager.SWIPE_UP) || InputManager.Check(InputManager.PINCH_OUT)) {
          if (scaleTo > scaleMin) {
            scaleTo = scaleTo / 2;
          }
        } else if (InputManager.Check(InputManager.SWIPE_DOWN) || InputManager.Check(InputManager.PINCH_IN)) {
          if (scaleTo < scaleMax) {
            scaleTo = scaleTo * 2;
          }
        }
      }

      // A drag moves the camera. A release counts as a tap only when no drag or pinch happened,
      // and a press records the camera position the drag is measured from.
      if (InputManager.isDrag()) {
        MoveCameraByDrag();
      } else if (InputManager.Check(InputManager.MU_TAP) && InputManager.isNotDragOrPinchDone()) {
        // Normal mode looks for tappable objects from height 0 up.
        TapObjectInfo objectInfo = GetTapObjectInfo((int)InputManager.msPos.x, (int)InputManager.msPos.y, 0);
        // Cleared on each tap, so only a building tapped now can set it again.
        isLevelUpShort = false;
        if (objectInfo != null && objectInfo.chara != null) { // キャラオブジェクト
          // A staff character gets all four buttons, 64 px apart at x = −96, −32, 32 and 96, with
          // its level and maximum level shown.
          if (objectInfo.chara.charaType == Character.STAFF_TYPE) { // 職員
            StaffInfo staff = StaffManager.staffs[objectInfo.chara.detailNo];
            StaffMaster staffMaster = StaffManager.staffMasters[staff.staffNumber];
            maxPanel.SetActive(true);
            UiManager.SetSelectedMaxLevel(staff.maxLevel);
            opLevelPanel.SetActive(true);
            UiManager.SetSelectedLevel(staff.level);
            infoBtn.SetActive(true);
            infoBtn.GetComponent<RectTransform>().localPosition = new Vector3(-96, 0, 0);
            moveBtn.SetActive(true);
            moveBtn.GetComponent<RectTransform>().localPosition = new Vector3(-32, 0, 0);
            walkBtn.SetActive(true);
            walkBtn.GetComponent<RectTransform>().localPosition = new Vector3(32, 0, 0);
            levelUpBtn.SetActive(true);
            levelUpBtn.GetComponent<RectTransform>().localPosition = new Vector3(96, 0, 0);
            // When isLevelUp equals FlagManager.OFF, the panel shows either the maximum-level icon
            // (level equals maximum) or the cost. Type 0 staff show no cost icon, and other types
            // show the stone cost, drawn in the narrow width 60 when the stone held is below it.
            // Any other isLevelUp value shows the cost as (0, 2, −1).
            if (staff.isLevelUp == FlagManager.OFF) {
              if (staff.maxLevel != staff.level) {
                levelUpMaxIcon.SetActive(false);
                if (staffMaster.staffType == 0) {
                  levelUpTypeIcon.SetActive(false);
                } else {
                  // 特殊型は石を表示
                  levelUpTypeIcon.SetActive(true);
                  double mn = MaterialManager.GetLevelUpStoneNum();
                  int stone = FlagManager.GetStone();
                  int denominationType = 6; // 石
                  int maxWidthType = -1;
                  if (mn > stone) {
                    maxWidthType = 60; // width: 60
                  }
                  UiManager.SetLevelUpMaterialNumber(mn, denominationType, maxWidthType);
                }
              } else {
                levelUpMaxIcon.SetActive(true);
                levelUpTypeIcon.SetActive(false);
              }
            } else {
              levelUpMaxIcon.SetActive(false);
              levelUpTypeIcon.SetActive(true);
              UiManager.SetLevelUpMaterialNumber(0, 2, -1);
            }
          } else if (objectInfo.chara.charaType == Character.BEAST_TYPE) { // 魔獣
            // Beasts and other characters get only the info button, centred.
            maxPanel.SetActive(false);
            opLevelPanel.SetActive(false);
            infoBtn.SetActive(true);
            infoBtn.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
            moveBtn.SetActive(false);
            walkBtn.SetActive(false);
            levelUpBtn.SetActive(false);
          } else if (objectInfo.chara.charaType == Character.OTHER_TYPE) { // その他
            maxPanel.SetActive(false);
            opLevelPanel.SetActive(false);
            infoBtn.SetActive(true);
            infoBtn.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
            moveBtn.SetActive(false);
            walkBtn.SetActive(false);
            levelUpBtn.SetActive(false);
          } else {
            // Any other character type hides every panel button, but the panel still opens.
            maxPanel.SetActive(false);
            opLevelPanel.SetActive(false);
            infoBtn.SetActive(false);
            moveBtn.SetActive(false);
            walkBtn.SetActive(false);
            levelUpBtn.SetActive(false);
          }
          // Opens the object panel, plays the tap sound and remembers the target; every branch
          // that hits an object does the same.
          UiManager.StartParts(UiManager.RECT_CURSOR_CENTER);
          SEManager.Instance.Play(seKeys[SE_INDEX_TAP_1]);
          this.tapObjectInfo = objectInfo; // タップした対象が何であるか
        } else if (objectInfo != null && objectInfo.mc != null) { // マップオブジェクト
          // The cell's pbi indexes PutBuildingManager.putBuildings, which holds the building's
          // level and maximum level.
          PutBuilding putBuilding = PutBuildingManager.putBuildings[objectInfo.mc.pbi];
          int level = putBuilding.level;
          int maxLevel = putBuilding.maxLevel;
          int grade = objectInfo.mc.mo.mog.grade;
          // Trees, etc objects and suijinkyo can be inspected and moved but have no level, so two
          // buttons sit at x = −32 and 32.
          if (objectInfo.mc.mo.isTree() || objectInfo.mc.mo.isEtc() || objectInfo.mc.mo.isSuijinkyo()) { // 木か、その他か、水神
            maxPanel.SetActive(false);
            opLevelPanel.SetActive(false);
            infoBtn.SetActive(true);
            infoBtn.GetComponent<RectTransform>().localPosition = new Vector3(-32, 0, 0);
            moveBtn.SetActive(true);
            moveBtn.GetComponent<RectTransform>().localPosition = new Vector3(32, 0, 0);
            walkBtn.SetActive(false);
            levelUpBtn.SetActive(false);
          } else if (objectInfo.mc.mo.isBuilding()) {
            // Buildings get three buttons at x = −64, 0 and 64, with the level shown against the
            // maximum.
            maxPanel.SetActive(true);
            UiManager.SetSelectedMaxLevel(maxLevel);
            opLevelPanel.SetActive(true);
            UiManager.SetSelectedLevel(level);
            infoBtn.SetActive(true);
            infoBtn.GetComponent<RectTransform>().localPosition = new Vector3(-64, 0, 0);
            moveBtn.SetActive(true);
            moveBtn.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
            walkBtn.SetActive(false);
            levelUpBtn.SetActive(true);
            levelUpBtn.GetComponent<RectTransform>().localPosition = new Vector3(64, 0, 0);
            levelUpTypeIcon.SetActive(true);
            // Below the maximum, the cost depends on whether a worker is at the building. Without
            // one, the cost for the next level at this grade is shown in prayer or coin according
            // to the building's material type. It is drawn at width 60 and isLevelUpShort is set
            // when the player holds too little.
            if (maxLevel != level) {
              levelUpMaxIcon.SetActive(false);
              if (!WorkerManager.isWorking(BaseInfoManager.mapNumber, objectInfo.mc.pbi)) {
                levelUpTypeIcon.SetActive(true);
                double mn = MaterialManager.GetLevelUpMaterialNum(level + 1, grade);
                int denominationType;

                int maxWidthType = -1;
                if (objectInfo.mc.mo.mog.GetMaterialType() == MaterialOriginGrowth.MATERIAL_TYPE_PRAYER) {
                  // 祈りが足りない場合
                  denominationType = UiManager.DENOMINATION_TYPE_PRAYER;
                  if (mn > BaseInfoManager.prayer) {
                    maxWidthType = 60; // width: 60
                    isLevelUpShort = true;
                  }
                } else {
                  denominationType = UiManager.DENOMINATION_TYPE_COIN;
                  if (mn > BaseInfoManager.coin) {
                    maxWidthType = 60; // width: 60
                    isLevelUpShort = true;
                  }
                }
                UiManager.SetLevelUpMaterialNumber(mn, denominationType, maxWidthType);
              } else {
                // With a worker at the building, the cost is shown as (0, 2, −1).
                levelUpTypeIcon.SetActive(true);
                UiManager.SetLevelUpMaterialNumber(0, 2, -1);
              }
            } else {
              levelUpMaxIcon.SetActive(true);
              levelUpTypeIcon.SetActive(false);
            }
          } else {
            // Map objects of any other kind open the panel with every button hidden.
            maxPanel.SetActive(false);
            opLevelPanel.SetActive(false);
            infoBtn.SetActive(false);
            moveBtn.SetActive(false);
            walkBtn.SetActive(false);
            levelUpBtn.SetActive(false);
          }
          UiManager.StartParts(UiManager.RECT_CURSOR_CENTER);
          SEManager.Instance.Play(seKeys[SE_INDEX_TAP_1]);
          this.tapObjectInfo = objectInfo; // タップした対象が何であるか
        } else if (objectInfo != null && objectInfo.isEnter) {
          // The entrance and the walk destination each get info and move buttons at x = −32 and
          // 32.
          maxPanel.SetActive(false);
          opLevelPanel.SetActive(false);
          infoBtn.SetActive(true);
          infoBtn.GetComponent<RectTransform>().localPosition = new Vector3(-32, 0, 0);
          moveBtn.SetActive(true);
          moveBtn.GetComponent<RectTransform>().localPosition = new Vector3(32, 0, 0);
          walkBtn.SetActive(false);
          levelUpBtn.SetActive(false);
          UiManager.StartParts(UiManager.RECT_CURSOR_CENTER);
          SEManager.Instance.Play(seKeys[SE_INDEX_TAP_1]);
          this.tapObjectInfo = objectInfo; // タップした対象が何であるか
        } else if (objectInfo != null && objectInfo.isSanpo) {
          maxPanel.SetActive(false);
          opLevelPanel.SetActive(false);
          infoBtn.SetActive(true);
          infoBtn.GetComponent<RectTransform>().localPosition = new Vector3(-32, 0, 0);
          moveBtn.SetActive(true);
          moveBtn.GetComponent<RectTransform>().localPosition = new Vector3(32, 0, 0);
          walkBtn.SetActive(false);
          levelUpBtn.SetActive(false);
          UiManager.StartParts(UiManager.RECT_CURSOR_CENTER);
          SEManager.Instance.Play(seKeys[SE_INDEX_TAP_1]);
          this.tapObjectInfo = objectInfo; // タップした対象が何であるか
        } else {
          // A tap on nothing closes the object panel unless it already equals STATE_OPENING.
          if (UiManager.GetState(UiManager.RECT_CURSOR_CENTER) != UiManager.STATE_OPENING) {
            UiManager.EndParts(UiManager.RECT_CURSOR_CENTER);
          }
        }
      } else if (InputManager.Check(InputManager.MD_TAP)) {
        // The camera position at press time is the base that MoveCameraByDrag offsets from.
        cameraStartPos = mainCamera.transform.position;
      }

      // 強制的にレベルアップボタンを表示/非表示
      if (tapObjectInfo != null
        && tapObjectInfo.mc != null
        && tapObjectInfo.mc.mo != null
        && tapObjectInfo.mc.mo.isBuilding()
        && levelUpBtn.activeSelf == true
        && isLevelUpShort == true) {
        // Runs each step while a building's panel shows a cost the player could not afford. It
        // re-reads the cost for the next level, and once coin or prayer covers it, redraws the
        // number at normal width and clears isLevelUpShort so the redraw happens once.
        PutBuilding putBuilding = PutBuildingManager.putBuildings[tapObjectInfo.mc.pbi];
        int level = putBuilding.level;
        int maxLevel = putBuilding.maxLevel;
        if (maxLevel != level) {
          int grade = tapObjectInfo.mc.mo.mog.grade;
          double mn = MaterialManager.GetLevelUpMaterialNum(level + 1, grade);
          int denominationType;
          // isShort becomes true when the held amount now covers the cost, and that triggers the
          // redraw below.
          bool isShort = false;
          if (tapObjectInfo.mc.mo.mog.GetMaterialType() == MaterialOriginGrowth.MATERIAL_TYPE_PRAYER) {
            denominationType = UiManager.DENOMINATION_TYPE_PRAYER;
            if (BaseInfoManager.prayer >= mn) {
              isShort = true;
            }
          } else {
            denominationType = UiManager.DENOMINATION_TYPE_COIN;
            if (BaseInfoManager.coin >= mn) {
              isShort = true;
            }
          }
          if (isShort) {
            UiManager.SetLevelUpMaterialNumber(mn, denominationType, -1);
            isLevelUpShort = false;
          }
        }
      }

      // The cursor follows the pointer at the current editing height, baseZ.
      MoveRectCursor();

      // World managers advance in this order, and the step ends with BaseInfoManager.CheckAndSave.
      await WorkerManager.Update(dTime);
      WaterManager.Update(dTime, this);
      CharacterManager.Update(dTime, this);
      WorshiperManager.Update(dTime, this);
      LabelManager.Update(dTime, this);
      UiManager.Update(dTime);
      StorageManager.Update(dTime);
      await StaffManager.Update(dTime);

      await BaseInfoManager.CheckAndSave();
    }

    /// <summary>
    /// One edit-mode step. It handles zoom, changes the editing height with the arrow keys, and
    /// acts on a tap according to currentDrawMode: delete, point (route test) or write (place). It
    /// also handles drags, which either slide the whole map or move the camera.
    /// </summary>
    async UniTask EditModeUpdate(float dTime) {
      float now = Time.time;
      // If the stored key time is ahead of Time.time, both are reset to 0 so the hold delay below
      // does not stall.
      if (now < preKeyDownTime) {
        now = preKeyDownTime = 0;
      }

      TutorialManager.Update(dTime);

      if (scaleTo == scale) {
        if (InputManager.Check(InputManager.SWIPE_UP) || InputManager.Check(InputManager.PINCH_OUT)) {
          if (scaleTo > scaleMin) {
            scaleTo = scaleTo / 2;
          }
        } else if (InputManager.Check(InputManager.SWIPE_DOWN) || InputManager.Check(InputManager.PINCH_IN)) {
          if (scaleTo < scaleMax) {
            scaleTo = scaleTo * 2;
          }
        }
      }

      // baseZ変更
      if (InputManager.Check(InputManager.ARROW_UP) || (InputManager.Check(InputManager.ARROW_UP_HOLD) && now - preKeyDownTime >= 0.3f)) {
        UnityEngine.Debug.Log("上キー: gameFrame = " + gameFrame);
        // A fresh press changes the height at once and records the time. Holding repeats on every
        // step once 0.3 s has passed since that press, because preKeyDownTime is not updated while
        // the key is held. For example, a press at t = 10.0 held down gives one change, and then
        // one change per 20 ms step from t = 10.3.
        if (InputManager.Check(InputManager.ARROW_UP)) {
          preKeyDownTime = now;
        }
        MapRect.ChangeBaseZ(1);
      } else if (InputManager.Check(InputManager.ARROW_DOWN) || (InputManager.Check(InputManager.ARROW_DOWN_HOLD) && now - preKeyDownTime >= 0.3f)) {
        Debug.Log("下キー: gameFrame = " + gameFrame);
        if (InputManager.Check(InputManager.ARROW_DOWN)) {
          preKeyDownTime = now;
        }
        MapRect.ChangeBaseZ(-1);
      }

      // Edit taps need the same no-drag, no-pinch release as in normal mode.
      if (InputManager.Check(InputManager.MU_TAP) && InputManager.isNotDragOrPinchDone()) {
        if (currentDrawMode == DRAW_MODE_DELETE) {
          // Passing baseZ means objects below the editing height are not picked.
          TapObjectInfo objectInfo = GetTapObjectInfo((int)InputManager.msPos.x, (int)InputManager.msPos.y, baseZ);

          if (objectInfo != null) {
            // Water sources are checked before everything else, then the entrance, the walk
            // destination, characters and finally map chips.
            if (objectInfo.waterSrcIndex != -1) {
              WaterManager.Remove(objectInfo.waterSrcIndex, this);
            } else if (objectInfo.isEnter) {
              EnterManager.Remove();
            } else if (objectInfo.isSanpo) {
              SanpoManager.Remove();
            } else if (objectInfo.chara != null) {
              CharacterManager.Remove(objectInfo.chara);
            } else if (objectInfo.mc != null) {
              // 大工さんがいる建物は削除できない
              if (objectInfo.mc.pbi != 0 && PutBuildingManager.putBuildings[objectInfo.mc.pbi].workerIndex != 0) {
                // A building whose putBuildings entry has a nonzero workerIndex cannot be deleted;
                // a message is shown and nothing is removed.
                MessageWindow.Disp(TextManager.Get(263), TextManager.Get(5), MessageWindow.OnClickOkBtn); // "大工さんの宿泊中です"
              } else if (ShrineManager.isShrine(objectInfo.mc.mo)) {
                // Shrines and suijinkyo have their own removal paths; every other map object goes
                // through the branch below.
                ShrineManager.Remove((int)objectInfo.mapPos.x, (int)objectInfo.mapPos.y, (int)objectInfo.mapPos.z, this, false);
              } else if (objectInfo.mc.mo.isSuijinkyo()) {
                SuijinkyoManager.Remove(objectInfo.mc.mo.number, (int)objectInfo.mapPos.x, (int)objectInfo.mapPos.y, (int)objectInfo.mapPos.z, this, false);
              } else {
                // pb is the entry for the chip's pbi, and its level and maximum level are recorded
                // before the level is zeroed.
                PutBuilding pb = PutBuildingManager.putBuildings[objectInfo.mc.pbi];
                if ((objectInfo.mc.mo.type != StorageInfoManager.TYPE_BUILDING) || (objectInfo.mc.mo.type == StorageInfoManager.TYPE_BUILDING) && pb.level > 0) { // 未配置の建物以外は配置数を減らす
                  PutCount.AddGradeCount(objectInfo.mc.mo.mog.grade, -1);
                }
                // GetOriginMci gives the origin cell of the tapped object, and comparing it with
                // selectedMapChipIndex shows whether the object being deleted is the one currently
                // selected for moving.
                int oldIndex = objectInfo.GetOriginMci();
                if (selectedMapChipIndex == oldIndex) { // このままだと、所持数が戻らないので、やり直し
                  Debug.Log("プレート選択直後の状態に戻す type:" + objectInfo.mc.mo.type + " number:" + objectInfo.mc.mo.number);
                  selectedStorageInfo = StorageInfoManager.Get(objectInfo.mc.mo.type, objectInfo.mc.mo.number);
                  // Clearing the index makes the next write tap place from storage again instead
                  // of trying to move the deleted object.
                  selectedMapChipIndex = -1;
                }
                // Records the removal together with the building's level, maximum level and
                // workerIndex from before the delete.
                MapManager.SetEditPutInfo(new EditPutInfo(EditPutInfo.PUT_TYPE_REMOVE, objectInfo.mc.mo.type, objectInfo.mc.mo.number, pb.pbi, pb.level, pb.maxLevel, pb.workerIndex));
                if (objectInfo.mc.mo.type == StorageInfoManager.TYPE_BUILDING && selectedStorageInfo != null && objectInfo.mc.mo.number == selectedStorageInfo.number) { // 一度配置した建物が、持ってるプレートだった場合
                  // Deleting a building with the same number as the held storage plate carries its
                  // level into putLevel and putMaxLevel, so placing it again keeps that level.
                  putLevel = pb.level;
                  putMaxLevel = pb.maxLevel;
                }
                // A level of 0 also stops SlideMap from shifting this entry's mci, because
                // SlideMap only moves entries whose level is above 0.
                PutBuildingManager.putBuildings[pb.pbi].level = 0; // 削除前に破却処理
                RemoveMapObject((int)objectInfo.mapPos.x, (int)objectInfo.mapPos.y, (int)objectInfo.mapPos.z);
              }
            }
          } else {
            // A tap that hit nothing removes a ground, sea or step chip at the cursor cell, if
            // there is one.
            RemoveGroundStepObject((int)cursorMapPos.x, (int)cursorMapPos.y, (int)cursorMapPos.z);
          }
          // Rects are redrawn for the current height after every delete tap.
          MapRect.SetRectsZ(baseZ);
        } else if (currentDrawMode == DRAW_MODE_POINT) { // ポイント
          // Point mode recomputes water reserves and then routes from the cursor cell, logging how
          // long the route search took.
          float time = Time.realtimeSinceStartup;
          WaterManager.SetWaterReserves();
          RouteManager.SetRoute(RouteManager.TYPE_ENTER_TO_MAIN, (int)cursorMapPos.x, (int)cursorMapPos.y, (int)cursorMapPos.z, 0); // ポイントした位置からルートを設定する
          Debug.Log("Set Route Time: " + (Time.realtimeSinceStartup - time));
        } else if (currentDrawMode == DRAW_MODE_WRITE) {
          if (TutorialManager.tutorialStep == 14 || TutorialManager.tutorialStep == 15) {
            // During tutorial steps 14 and 15, placement is forced to the fixed tutorial cell (23,
            // 24, 2) wherever the player tapped.
            isTutorialPutDone = true;
            cursorMapPos.x = TUTORIAL_POS_X;
            cursorMapPos.y = TUTORIAL_POS_Y;
            cursorMapPos.z = TUTORIAL_POS_Z;
          }
          // grade receives the pbi stored at the selected cell, or −1 when nothing was picked up
          // from the map, and is passed on to isPuttable.
          int grade = selectedMapChipIndex != -1 ? mapChips[selectedMapChipIndex].pbi : -1;
          if (selectedMapObject != null) {
            // A cell that cannot take the object gets a red outline and nothing is placed.
            if (!MapManager.isPuttable(selectedMapObject, (int)cursorMapPos.x, (int)cursorMapPos.y, (int)cursorMapPos.z, grade)) { // マップに配置できない
              MapRect.SetRedRect(selectedMapObject, (int)cursorMapPos.x, (int)cursorMapPos.y, (int)cursorMapPos.z);
            } else {
              MapRect.ClearRedRect();
              // Beasts, water sources, the entrance, the walk destination, shrines and suijinkyo
              // each go to their own manager instead of being written into mapChips here.
              if (selectedMapObject.type == MapObject.TYPE_BEAST) { // 魔獣
                CharacterManager.Set((int)cursorMapPos.x, (int)cursorMapPos.y, (int)cursorMapPos.z, selectedMapObject.number, selectedMapObject.direction, this);
              } else if (selectedMapObject.isWaterSrc()) {
                WaterManager.SetWaterSrc(selectedMapObject.direction, (int)cursorMapPos.x, (int)cursorMapPos.y, (int)cursorMapPos.z, this);
              } else if (selectedMapObject.type == MapObject.TYPE_ETC && selectedMapObject.number == MapObject.NUM_ETC_ENTER) { // 入り口
                EnterManager.Set((int)cursorMapPos.x, (int)cursorMapPos.y, (int)cursorMapPos.z, selectedMapObject.direction);
                Debug.Log("route = " + RouteManager.GetDirection(RouteManager.TYPE_MAIN_TO_SHRINE, (int)cursorMapPos.x, (int)cursorMapPos.y, (int)cursorMapPos.z));
                Debug.Log("waterReserve = " + WaterManager.waterReserves[(int)cursorMapPos.x + (int)cursorMapPos.y * MAP_SIZE_X + (int)cursorMapPos.z * MAP_SIZE]);
              } else if (selectedMapObject.type == MapObject.TYPE_ETC && selectedMapObject.number == MapObject.NUM_ETC_SANPO) { // 散歩先
                SanpoManager.Set((int)cursorMapPos.x, (int)cursorMapPos.y, (int)cursorMapPos.z, selectedMapObject.direction);
              } else if (ShrineManager.isShrine(selectedMapObject)) { // 神社の配置
                ShrineManager.Set((int)cursorMapPos.x, (int)cursorMapPos.y, (int)cursorMapPos.z, selectedMapObject.number, selectedMapObject.direction, this);
              } else if (selectedMapObject.isSuijinkyo()) { // 水神の配置
                SuijinkyoManager.Set((int)cursorMapPos.x, (int)cursorMapPos.y, (int)cursorMapPos.z, selectedMapObject.number, selectedMapObject.direction, this);
              } else {
                // Ordinary objects come from one of two sources: storage, when selectedStorageInfo
                // is set, or the cell where the object was last placed, when selectedMapChipIndex
                // is 0 or more. With neither, the object is simply placed again with pbi 0.
                int deletePutBuildingIndex = 0;
                bool isMaxOver = false;
                if (selectedStorageInfo != null) { // 倉庫から選択したものを配置する
                  // Ground and step pieces neither record a cell index nor count toward the
                  // placement limits.
                  if ((selectedStorageInfo.type != MapObject.TYPE_GROUND) && (selectedStorageInfo.type != MapObject.TYPE_STEP)) {
                    // The new object's origin cell becomes the selected index, so the next write
                    // tap moves this object.
                    selectedMapChipIndex = (int)cursorMapPos.x + (int)cursorMapPos.y * MAP_SIZE_X + (int)cursorMapPos.z * MAP_SIZE_X * MAP_SIZE_Y;
                    if (selectedStorageInfo.type == StorageInfoManager.TYPE_BUILDING || selectedStorageInfo.type == StorageInfoManager.TYPE_TREE) {
                      int gradeKind = Grade.GetGrade(selectedStorageInfo.type, selectedStorageInfo.number);
                      // Buildings and trees are counted per grade. At the limit, a message with
                      // text gradeKind − 1 is shown, nothing is placed and the storage selection
                      // is kept.
                      if (PutCount.counts[gradeKind] >= PutCount.maxNum[gradeKind]) {
                        Debug.Log("Max Put Count! :" + PutCount.counts[gradeKind]);
                        isMaxOver = true;
                        MessageWindow.Disp(TextManager.Get(gradeKind - 1), TextManager.Get(5), MessageWindow.OnClickOkBtn);
                      } else {
                        // The grade count goes up. A building then claims a free putBuildings
                        // slot, which gets the new cell index and the level taken from putLevel
                        // and putMaxLevel.
                        PutCount.AddGradeCount((byte)gradeKind, 1);
                        if (selectedStorageInfo.type == StorageInfoManager.TYPE_BUILDING) {
                          deletePutBuildingIndex = PutBuildingManager.GetUseableIndex();
                          PutBuildingManager.putBuildings[deletePutBuildingIndex].mci = selectedMapChipIndex;
                          PutBuildingManager.putBuildings[deletePutBuildingIndex].level = putLevel;
                          PutBuildingManager.putBuildings[deletePutBuildingIndex].maxLevel = putMaxLevel;
                        }
                        // Records the placement; for trees deletePutBuildingIndex stays 0.
                        MapManager.SetEditPutInfo(new EditPutInfo(EditPutInfo.PUT_TYPE_PUT, selectedStorageInfo.type, selectedStorageInfo.number, deletePutBuildingIndex, 1, 15, 0));
                      }
                    }
                  }
                  // The storage selection is dropped only after a successful placement, so the
                  // next tap moves the placed object instead of taking another from storage.
                  if (!isMaxOver) {
                    selectedStorageInfo = null;
                  }
                } else {
                  // If the remembered cell no longer holds the selected object (after a delete or
                  // a map switch), nothing is placed.
                  if (selectedMapChipIndex >= 0 && mapChips[selectedMapChipIndex].mo != selectedMapObject) {
                    isMaxOver = true; // 移動元にもう無い（削除・地域の切替の後）：置かない
                  } else if (selectedMapChipIndex >= 0) {
                    // Moving removes the object at the old cell, takes the building index it
                    // carried and points that building entry at the new cell.
                    deletePutBuildingIndex = RemoveMapObject(selectedMapChipIndex);
                    selectedMapChipIndex = (int)cursorMapPos.x + (int)cursorMapPos.y * MAP_SIZE_X + (int)cursorMapPos.z * MAP_SIZE_X * MAP_SIZE_Y;
                    PutBuildingManager.putBuildings[deletePutBuildingIndex].mci = selectedMapChipIndex;
                  }
                }
                if (!isMaxOver) {
                  // Places the object whether it came from storage, was moved or is being placed
                  // again, unless a limit or a missing source blocked it.
                  PutMapObject(selectedMapObject, (int)cursorMapPos.x, (int)cursorMapPos.y, (int)cursorMapPos.z, selectedMapObjectAnim, deletePutBuildingIndex);
                }
              }
              // Rects are redrawn at the current height after any placement attempt that passed
              // isPuttable.
              MapRect.SetRectsZ(baseZ);
            }
          }
        }
      }

      // マップスライド
      if (InputManager.isDrag()) {
        if (currentDrawMode == DRAW_MODE_SLIDE) {
          // In slide mode the previous and current pointer positions are converted to map cells at
          // height 0. The map shifts by their whole-cell difference, so a movement of less than
          // one cell shifts nothing.
          Vector3 startMapPos = ScreenToMap((int)InputManager.msPosPre.x, (int)InputManager.msPosPre.y, 0);
          Vector3 dragMapPos = ScreenToMap((int)InputManager.msPos.x, (int)InputManager.msPos.y, 0);
          SlideMap((int)(dragMapPos.x - startMapPos.x), (int)(dragMapPos.y - startMapPos.y), baseZ);
        } else {
          MoveCameraByDrag();
        }
      } else if (InputManager.Check(InputManager.MD_TAP)) {
        // As in normal mode, the press records the camera base for a following drag.
        cameraStartPos = mainCamera.transform.position;
      }

      // Edit mode advances only the cursor, labels, UI, storage and staff; characters and water do
      // not advance.
      MoveRectCursor();
      LabelManager.Update(dTime, this);
      UiManager.Update(dTime);
      StorageManager.Update(dTime);
      await StaffManager.Update(dTime);
    }

    /// <summary>
    /// One battle step. Zoom and drag work as in normal mode, but a tap only ever offers the info
    /// button, centred, and plays no sound. The step advances characters, water and the battle and
    /// then saves.
    /// </summary>
    async UniTask BattleModeUpdate(float dTime) {
      float now = Time.time;
      if (now < preKeyDownTime) {
        now = preKeyDownTime = 0;
      }

      // A checksum of 0 stops the battle step entirely, as it does the whole loop in Update.
      if (BaseInfoManager.checksum == 0) {
        return; // 不正あり
      }

      TutorialManager.Update(dTime);

      if (scaleTo == scale) {
        if (InputManager.Check(InputManager.SWIPE_UP) || InputManager.Check(InputManager.PINCH_OUT)) {
          if (scaleTo > scaleMin) {
            scaleTo = scaleTo / 2;
          }
        } else if (InputManager.Check(InputManager.SWIPE_DOWN) || InputManager.Check(InputManager.PINCH_IN)) {
          if (scaleTo < scaleMax) {
            scaleTo = scaleTo * 2;
          }
        }
      }

      if (InputManager.isDrag()) {
        MoveCameraByDrag();
      } else if (InputManager.Check(InputManager.MU_TAP) && InputManager.isNotDragOrPinchDone()) {
        // Battle taps also search from height 0 up.
        TapObjectInfo objectInfo = GetTapObjectInfo((int)InputManager.msPos.x, (int)InputManager.msPos.y, 0);
        isLevelUpShort = false;
        if (objectInfo != null && objectInfo.chara != null) { // キャラオブジェクト
          if (objectInfo.chara.charaType == Character.STAFF_TYPE) { // 職員
            // In battle, every tappable kind gets at most the centred info button; levelling and
            // moving are not offered.
            maxPanel.SetActive(false);
            opLevelPanel.SetActive(false);
            infoBtn.SetActive(true);
            infoBtn.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
            moveBtn.SetActive(false);
            walkBtn.SetActive(false);
            levelUpBtn.SetActive(false);
          } else if (objectInfo.chara.charaType == Character.BEAST_TYPE) { // 魔獣
            maxPanel.SetActive(false);
            opLevelPanel.SetActive(false);
            infoBtn.SetActive(true);
            infoBtn.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
            moveBtn.SetActive(false);
            walkBtn.SetActive(false);
            levelUpBtn.SetActive(false);
          } else if (objectInfo.chara.charaType == Character.OTHER_TYPE) { // その他
            maxPanel.SetActive(false);
            opLevelPanel.SetActive(false);
            infoBtn.SetActive(true);
            infoBtn.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
            moveBtn.SetActive(false);
            walkBtn.SetActive(false);
            levelUpBtn.SetActive(false);
          } else {
            maxPanel.SetActive(false);
            opLevelPanel.SetActive(false);
            infoBtn.SetActive(false);
            moveBtn.SetActive(false);
            walkBtn.SetActive(false);
            levelUpBtn.SetActive(false);
          }
          UiManager.StartParts(UiManager.RECT_CURSOR_CENTER);
          this.tapObjectInfo = objectInfo; // タップした対象が何であるか
        } else if (objectInfo != null && objectInfo.mc != null) { // マップオブジェクト
          if (objectInfo.mc.mo.isBuilding()) {
            maxPanel.SetActive(false);
            opLevelPanel.SetActive(false);
            infoBtn.SetActive(true);
            infoBtn.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
            moveBtn.SetActive(false);
            walkBtn.SetActive(false);
            levelUpBtn.SetActive(false);
          } else if (objectInfo.mc.mo.isTree() || objectInfo.mc.mo.isEtc()) {
            maxPanel.SetActive(false);
            opLevelPanel.SetActive(false);
            infoBtn.SetActive(true);
            infoBtn.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
            moveBtn.SetActive(false);
            walkBtn.SetActive(false);
            levelUpBtn.SetActive(false);
          } else {
            maxPanel.SetActive(false);
            opLevelPanel.SetActive(false);
            infoBtn.SetActive(false);
            moveBtn.SetActive(false);
            walkBtn.SetActive(false);
            levelUpBtn.SetActive(false);
          }
          UiManager.StartParts(UiManager.RECT_CURSOR_CENTER);
          this.tapObjectInfo = objectInfo; // タップした対象が何であるか
        } else if (objectInfo != null && objectInfo.isEnter) {
          maxPanel.SetActive(false);
          opLevelPanel.SetActive(false);
          infoBtn.SetActive(true);
          infoBtn.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
          moveBtn.SetActive(false);
          walkBtn.SetActive(false);
          levelUpBtn.SetActive(false);
          UiManager.StartParts(UiManager.RECT_CURSOR_CENTER);
          this.tapObjectInfo = objectInfo; // タップした対象が何であるか
        } else if (objectInfo != null && objectInfo.isSanpo) {
          maxPanel.SetActive(false);
          opLevelPanel.SetActive(false);
          infoBtn.SetActive(true);
          infoBtn.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
          moveBtn.SetActive(false);
          walkBtn.SetActive(false);
          levelUpBtn.SetActive(false);
          UiManager.StartParts(UiManager.RECT_CURSOR_CENTER);
          this.tapObjectInfo = objectInfo; // タップした対象が何であるか
        } else {
          if (UiManager.GetState(UiManager.RECT_CURSOR_CENTER) != UiManager.STATE_OPENING) {
            UiManager.EndParts(UiManager.RECT_CURSOR_CENTER);
          }
        }
      } else if (InputManager.Check(InputManager.MD_TAP)) {
        cameraStartPos = mainCamera.transform.position;
      }

      // Battle mode does not advance workers, worshipers, storage or staff, so their timers pause
      // while a battle runs.
      MoveRectCursor();
      WaterManager.Update(dTime, this);
      CharacterManager.Update(dTime, this);
      LabelManager.Update(dTime, this);
      UiManager.Update(dTime);

      await BattleManager.Update(dTime);

      await BaseInfoManager.CheckAndSave();
    }

    void SelectChipModeUpdate(float dTime) {
      UiManager.Update(dTime);
    }

    /// <summary>
    /// Storage and staff screens close on EXIT by ending the screen and returning to normal mode;
    /// the label, UI and screen updates below still run in that same step.
    /// </summary>
    void StorageModeUpdate(float dTime) {
      if (InputManager.Check(InputManager.EXIT)) {
        // 戻る
        EndStorageMode();
        StartNormalMode();
      }
      LabelManager.Update(dTime, this);
      UiManager.Update(dTime);
      StorageManager.Update(dTime);
    }

    async UniTask StaffModeUpdate(float dTime) {
      if (InputManager.Check(InputManager.EXIT)) {
        // 戻る
        EndStaffMode();
        StartNormalMode();
      }
      LabelManager.Update(dTime, this);
      UiManager.Update(dTime);
      await StaffManager.Update(dTime);
    }

    /// <summary>
    /// EXIT hides the picker and returns to normal mode without changing the map.
    /// </summary>
    void SelectMapModeUpdate() {
      if (InputManager.Check(InputManager.EXIT)) {
        EndSelectMapMode(mapSelector);
      }
    }

    void LoadingModeUpdate() {
    }

    /// <summary>
    /// Chooses the zoom range from the shorter screen side. Below 600 px the target is 1 within 1
    /// to 4, below 1000 px it is 2 within 1 to 4, and otherwise it is 4 within 2 to 8. For example,
    /// a 720 × 1280 screen gives a target of 2. scale itself starts at 1 and eases up.
    /// </summary>
    void InitScale() {
      int mScreenStd = (Screen.height <= Screen.width) ? Screen.height : Screen.width;
      if (mScreenStd < SCREEN_SIZE_1) {
        scaleTo = 1;
        scaleMax = 4;
        scaleMin = 1;
      } else if (mScreenStd < SCREEN_SIZE_2) {
        scaleTo = 2;
        scaleMax = 4;
        scaleMin = 1;
      } else {
        scaleTo = 4;
        scaleMax = 8;
        scaleMin = 2;
      }
      scale = 1;
    }

    /// <summary>
    /// Uses the screen size rounded down to an even number of pixels as the reference resolution,
    /// so a width of 1079 gives 1078.
    /// </summary>
    void SetPPCResolution() {
      PixelPerfectCamera ppc = mainCamera.GetComponent<PixelPerfectCamera>();
      ppc.refResolutionX = Screen.width % 2 == 0 ? Screen.width : Screen.width - 1;
      ppc.refResolutionY = Screen.height % 2 == 0 ? Screen.height : Screen.height - 1;
    }

    /// <summary>
    /// The pixels per unit are truncated to an int, so a scale of 1.05 gives 12 (from 12.6) and 1.5
    /// gives 18.
    /// </summary>
    void SetScale(float scale) {
      PixelPerfectCamera ppc = mainCamera.GetComponent<PixelPerfectCamera>();
      ppc.assetsPPU = (int)(PPU * scale);
    }

    /// <summary>
    /// タイルの番号からマップチップの配列の番号を返す
    /// </summary>
    public int GetMci(int x, int y, int z) {
      if ((x < 0 || MAP_SIZE_X <= x)
        || (y < 0 || MAP_SIZE_Y <= y)
        || (z < 0 || MAP_SIZE_Z <= z)) {
        return -1;
      }
      return x + y * MAP_SIZE_X + z * MAP_SIZE;
    }

    /// <summary>
    /// デバッグ用のテキストを表示する
    /// </summary>
    /// <param name="fps">現在のFPS</param>
    void SetDebugText(float fps, float rss, int repeatNum) {
      int mci = GetMci((int)cursorMapPos.x, (int)cursorMapPos.y, (int)cursorMapPos.z);
      debugText.text =
        "W:" + Screen.width + " H:" + Screen.height + "   FPS:" + fps
        + "\nrepeatNum:" + repeatNum
        + "\nssTime:" + ssTime
        + "\nrss:" + rss
        + "\nlastTime:" + BaseInfoManager.lastTime
        + "\nMem (Used ):" + Profiler.GetTotalAllocatedMemoryLong()
        + "\nMem (Rsrvd):" + Profiler.GetTotalUnusedReservedMemoryLong()
        + "\nMem (Total):" + Profiler.GetTotalReservedMemoryLong()
        + "\ncurrentMode:" + currentMode
        + "\nマウス(Screen) X:" + (int)InputManager.msPos.x + " Y:" + (int)InputManager.msPos.y
        + "\nカメラ(World) X:" + mainCamera.transform.position.x + " Y:" + mainCamera.transform.position.y
        + "\nカーソル(Map) X:" + cursorMapPos.x + " Y:" + cursorMapPos.y + " Z:" + cursorMapPos.z
        + "\nBaseInfoManager.mapNumber: " + BaseInfoManager.mapNumber
        + "\n配置数 N:" + PutCount.counts[Grade.GR_N]
        + " R:" + PutCount.counts[Grade.GR_R]
        + " SR:" + PutCount.counts[Grade.GR_SR]
        + " SSR:" + PutCount.counts[Grade.GR_SSR]
        + "\nbasePower:" + MapManager.basePower
        + " power:" + MapManager.power
        + "\naddCoin:" + MapManager.addCoin
        + "\naddPrayer:" + MapManager.addPrayer
        + "\ngameSpeed :" + gameSpeed
        + " bs:" + battleSpeed
        + "\n上下キー:高度変更 :" + baseZ
        ;
    }

    /// <summary>
    /// ロード中テキストを表示する
    /// </summary>
    /// <param name="str">テキストの内容</param>
    void SetLoadingText(String str) {
      if (loadingText == null) {
        return;
      }
      loadingText.text = str;
    }

    /// <summary>
    /// テキスト表示
    /// </summary>
    /// <param name="completed">ロード済み件数</param>
    /// <param name="all">ロード数</param>
    void SetLoadingText(int completed, int all) {
      // A total of 0 returns early so the percentage never divides by zero. The percentage is
      // truncated by integer division; for example, 7 of 9 shows 77 %.
      if (loadingText == null || all == 0) {
        return;
      }
      int par = completed * 100 / all;
      loadingText.text = "Loading " + par + " %  (" + completed + "/" + all + ")";
    }

    /// <summary>
    /// 水の配管の状態を変更する
    /// </summary>
    public void ChangeWaterState() {
      // Toggles the water between on and off and updates the button image to match. A state other
      // than on or off leaves the water unchanged.
      if (WaterManager.state == WaterManager.STATE_OFF) {
        UiManager.ChangeWaterBtnImage(true);
        WaterManager.Start(this);
      } else if (WaterManager.state == WaterManager.STATE_ON) {
        UiManager.ChangeWaterBtnImage(false);
        WaterManager.Stop(this);
      }
      // Slots 9, 0 and 10 of MapManager.objTypes gate the three route types, the same checks
      // StartNormalMode makes. Each route whose slot is nonzero is recomputed after the water
      // change.
      if (MapManager.objTypes[9] != 0) {
        RouteManager.SetRoute(RouteManager.TYPE_MAIN_TO_SHRINE, -1, -1, -1, 0);
      }
      if (MapManager.objTypes[0] != 0) {
        RouteManager.SetRoute(RouteManager.TYPE_MAIN_GROUND, -1, -1, -1, 0);
      }
      if (MapManager.objTypes[10] != 0) {
        RouteManager.SetRoute(RouteManager.TYPE_ENTER_TO_MAIN, -1, -1, -1, 0);
      }
    }

    /// <summary>
    /// Downloads a chip sprite as a PNG from HOST. On a network or HTTP error, or when no texture
    /// is decoded, it returns the dummy resource sprite instead of failing.
    /// </summary>
    async UniTask<Sprite> LoadRemoteSprite(string key, int type) {
      UnityEngine.Debug.Log("key = " + key);
      using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(HOST + "/img/" + key + ".png")) {
        await www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError) {
          Debug.Log(www.error);
          return rscSprites[RSC_DUMMY];
        } else {
          Texture2D texture = DownloadHandlerTexture.GetContent(www);
          if (texture == null) {
            Debug.Log("画像なし:" + key);
            return rscSprites[RSC_DUMMY];
          } else {
            // Point filtering and clamped edges keep the pixel art sharp when scaled.
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
            // Character sprites pivot at the horizontal centre, a quarter of the way up; every
            // other type pivots at the bottom-left corner. All use PPU 12 pixels per unit.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), type == MapObject.TYPE_CHARA ? new Vector2(0.5f, 0.25f) : new Vector2(0, 0), PPU);
          }
        }
      }
    }

    /// <summary>
    /// Fills rscSprites once during Start. Dictionary.Add throws on a key that is already present,
    /// so a second run on the same dictionary would fail.
    /// </summary>
    async UniTask LoadRscSprites(Dictionary<string, Sprite> rscSprites) {
      // Atlasを使わないもの
      string key = RSC_DUMMY;
      Sprite s = await Addressables.LoadAssetAsync<Sprite>(key).Task;
      rscSprites.Add(key, s);
      key = RSC_BTN_UPLOAD;
      s = await Addressables.LoadAssetAsync<Sprite>(key).Task;
      rscSprites.Add(key, s);
      key = RSC_BTN_RELOAD;
      s = await Addressables.LoadAssetAsync<Sprite>(key).Task;
      rscSprites.Add(key, s);
      key = RSC_NUMBER_L;
      // Each sheet is loaded as all its slices, and slice i is stored under the key followed by i.
      Sprite[] sl = Resources.LoadAll<Sprite>("imgs/" + key);
      for (int i = 0; i < sl.Length; i++) {
        rscSprites.Add(key + i, sl[i]);
      }
      key = RSC_NUMBER_S;
      sl = Resources.LoadAll<Sprite>("imgs/" + key);
      for (int i = 0; i < sl.Length; i++) {
        rscSprites.Add(key + i, sl[i]);
      }
      key = RSC_MAIN_ICON;
      sl = Resources.LoadAll<Sprite>("imgs/" + key);
      for (int i = 0; i < sl.Length; i++) {
        rscSprites.Add(key + i, sl[i]);
      }
      key = RSC_ETC_ICON;
      sl = Resources.LoadAll<Sprite>("imgs/" + key);
      for (int i = 0; i < sl.Length; i++) {
        rscSprites.Add(key + i, sl[i]);
      }

      // Atlasを使うもの
      key = RSC_GOSHINBOKU_SHOP;
      s = await Addressables.LoadAssetAsync<Sprite>(key).Task;
      rscSprites.Add(key, s);
      key = RSC_OMIKUJIYA_SHOP;
      s = await Addressables.LoadAssetAsync<Sprite>(key).Task;
      rscSprites.Add(key, s);
    }

    /// <summary>
    /// Fills mapSprites with one sprite per drawn chip for every map object and animation frame.
    /// Keys have the form type_number_direction_anim_x_y_z, the same form PutMapObject and
    /// ReloadSprite build. Character objects read from the co atlas and all others from the mo
    /// atlas, and a missing sprite falls back to the dummy.
    /// </summary>
    async UniTask LoadMapSprites(Dictionary<string, Sprite> mapSprites) {
      // 読み込み総数を計算しておく
      int all = 0;
      // all and completed are counted across every chip of every frame, including chips that draw
      // no sprite.
      int completed = 0;
      // Assumes loadingText is assigned; unlike SetLoadingText, there is no null check here.
      loadingText.enabled = true;

      foreach (MapObject mapObject in MapObjects.mapObjects.Values) {
        for (int animIndex = 0; animIndex < mapObject.animationNum; animIndex++) {
          for (int z = 0; z < mapObject.wz; z++) {
            for (int y = 0; y < mapObject.wy; y++) {
              for (int x = 0; x < mapObject.wx; x++) {
                all++;
              }
            }
          }
        }
      }

      // リソースの取得
      SpriteAtlas moAtlas = await Addressables.LoadAssetAsync<SpriteAtlas>(RSC_MO).Task;
      // Both atlases are loaded before the loop, which then reads sprites from them synchronously.
      SpriteAtlas coAtlas = await Addressables.LoadAssetAsync<SpriteAtlas>(RSC_CO).Task;

      // async forはない
      foreach (MapObject mapObject in MapObjects.mapObjects.Values) {
        // The object type alone decides which of the two atlases is used.
        SpriteAtlas atlas = mapObject.type == StorageInfoManager.TYPE_CHARA ? coAtlas : moAtlas;
        for (int animIndex = 0; animIndex < mapObject.animationNum; animIndex++) {
          for (int z = 0; z < mapObject.wz; z++) {
            for (int y = 0; y < mapObject.wy; y++) {
              for (int x = 0; x < mapObject.wx; x++) {
                // Only chips that CheckChipImg marks as visible get a sprite key, which keeps the
                // dictionary to the faces that are drawn.
                if (CheckChipImg(x, y, z, mapObject.wz)) {
                  string key = mapObject.type + "_" + mapObject.number + "_" + mapObject.direction + "_" + animIndex + "_" + x + "_" + y + "_" + z;
                  Sprite s = atlas.GetSprite(key);
                  // A sprite missing from the atlas is replaced by the dummy and logged, so every
                  // visible key still resolves in PutMapObject.
                  if (s == null) {
                    s = rscSprites[RSC_DUMMY];
                    Debug.Log("画像なし:" + key);
                  }
                  mapSprites.Add(key, s);
                }
                // Counted for every chip, visible or not.
                completed++;
              }
            }
          }
        }
      }

      // ダミーはmerged(Atlas)に含まれていないので、ここで含める
      mapSprites.Add(RSC_DUMMY, rscSprites[RSC_DUMMY]);
      loadingText.enabled = false;
      Debug.Log("0 Complete LoadMapSprites() ----------------------------");
    }

    /// <summary>
    /// Downloads every visible chip sprite of one object frame again from HOST and swaps it into
    /// mapSprites and into the chip selector.
    /// </summary>
    async UniTask ReloadSprite(MapObject mo, byte anim) {
      for (byte z = 0; z < mo.wz; z++) {
        for (byte y = 0; y < mo.wy; y++) {
          for (byte x = 0; x < mo.wx; x++) {
            if (CheckChipImg(x, y, z, mo.wz)) {
              string key = mo.type + "_" + mo.number + "_" + mo.direction + "_" + anim + "_" + x + "_" + y + "_" + z;
              // LoadRemoteSprite returns the dummy on failure, so a failed download also replaces
              // the entry, with the dummy.
              Sprite rs = await LoadRemoteSprite(key, mo.type);
              if (rs != null) {
                // The old entry is removed first because Dictionary.Add would throw on a duplicate
                // key.
                mapSprites.Remove(key);
                mapSprites.Add(key, rs);
                // Requires a selector image named selector_ plus the key to be present in the
                // scene; its size is set to the new sprite's pixel size.
                Image img = GameObject.Find("selector_" + key).GetComponent<Image>();
                img.sprite = rs;
                img.GetComponent<RectTransform>().sizeDelta = new Vector2(rs.rect.width, rs.rect.height);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// カメラの移動
    /// </summary>
    void MoveCamera() {
      // Edge scrolling: a pointer within 24 px of a screen edge moves the camera one world unit
      // per call toward that edge, within x −64 to 64 and y 0 to 104.
      Vector3 mcp = mainCamera.transform.position;
      if (InputManager.msPos.x <= 24 && mcp.x > -64) {
        mainCamera.transform.position = mcp + new Vector3(-1, 0, 0);
      } else if (InputManager.msPos.x >= Screen.width - 24 && mcp.x < 64) {
        mainCamera.transform.position = mcp + new Vector3(1, 0, 0);
      }
      if (InputManager.msPos.y <= 24 && mcp.y > 0) {
        mainCamera.transform.position = mcp + new Vector3(0, -1, 0);
      } else if (InputManager.msPos.y >= Screen.height - 24 && mcp.y < 104) {
        mainCamera.transform.position = mcp + new Vector3(0, 1, 0);
      }
    }

    /// <summary>
    /// ドラッグしたときのカメラの移動
    /// </summary>
    void MoveCameraByDrag() {
      // A negative start x means no drag origin was recorded, so the camera stays put.
      if (InputManager.startPos.x < 0) {
        return;
      }
      // Converts the pixel offset of the drag into world units at the current zoom.
      int ppu = (int)(PPU * scale);
      // The camera moves opposite to the finger so the map follows it. For example, at 24 pixels
      // per unit, a drag 48 px to the right moves the camera 2 units left of where it was at press
      // time.
      float newCameraX = cameraStartPos.x + (InputManager.startPos.x - InputManager.msPos.x) / ppu;
      // The new position is clamped to x −64 to 64 and y 0 to 90.
      if (newCameraX < -64) {
        newCameraX = -64;
      } else if (newCameraX > 64) {
        newCameraX = 64;
      }
      float newCameraY = cameraStartPos.y + (InputManager.startPos.y - InputManager.msPos.y) / ppu; // ドラッグした座標から、カメラの座標計算
      if (newCameraY < 0) {
        newCameraY = 0;
      } else if (newCameraY > 90) {
        newCameraY = 90;
      }
      float z = mainCamera.transform.position.z;
      mainCamera.transform.position = new Vector3(newCameraX, newCameraY, z);
    }

    /// <summary>
    /// カメラの座標をリセット
    /// </summary>
    public void ResetCamera() {
      // The fixed start view; z −10 places the camera in front of every world z that the order
      // functions produce.
      mainCamera.transform.position = new Vector3(-9.66f, 53f, -10);
    }

    /// <summary>
    /// カメラの座標をセット
    /// </summary>
    public void SetCamera(float x, float y) {
      // Keeps the same camera z of −10 as ResetCamera.
      mainCamera.transform.position = new Vector3(x, y, -10);
    }

    /// <summary>
    /// カーソルを移動する
    /// </summary>
    void MoveRectCursor() {
      // cursorMapPos is what edit-mode taps act on, so it is refreshed every step from the pointer
      // at the current editing height.
      Vector3 cmp = cursorMapPos = ScreenToMap((int)InputManager.msPos.x, (int)InputManager.msPos.y, baseZ);
      // The cursor uses OBJ_CURSOR, which sorts slightly in front of the other items in the same
      // cell.
      rectc.transform.position = MapToWorld((int)cmp.x, (int)cmp.y, (int)cmp.z, Main.OBJ_CURSOR);
    }

    /// <summary>
    /// ゲームの座標をマップの座標に変換する
    /// </summary>
    public static Vector3 GameToMap(float x, float y, float z) {
      // Zは切り捨てすることに注意
      return new Vector3((float)Math.Floor(x + 0.5f), (float)Math.Floor(y + 0.5f), (float)Math.Floor(z));
    }

    /// <summary>
    /// ゲームの座標をマップの座標に変換する
    /// </summary>
    public static Vector3 GameToMap(Vector3 gamePos) {
      // Zは切り捨てすることに注意
      return GameToMap(gamePos.x, gamePos.y, gamePos.z);
    }

    /// <summary>
    /// ゲームの座標をワールド座標に変換する
    /// </summary>
    public static Vector3 GameToWorld(float x, float y, float z, int type = Main.OBJ_NORMAL, short posIndex = 0) {
      // The isometric projection: world x = 2(x − y) and world y = x + y + z. For example, game
      // (3, 1, 2) gives world x 4 and world y 6 before any type offset.
      float tmpx = (x - y) * 2;
      float tmpy = x + y + z;
      float tmpz;
      // Ground-aligned types (ground, rect, water, waterfall, enter, walk destination, cursor)
      // shift by (−2, −1) to line their sprite origin up with the tile. Normal objects, characters
      // and overlaps are not shifted.
      if (type == Main.OBJ_GROUND) { // ground, groundStep, seaにはオリジンがある
        tmpx = tmpx - 2;
        tmpy = tmpy - 1;
        tmpz = GetGroundOrder((int)x, (int)y, (int)z);
      } else if (type == Main.OBJ_RECT) {
        tmpx = tmpx - 2;
        tmpy = tmpy - 1;
        tmpz = GetRectOrder((int)x, (int)y, (int)z);
      } else if (type == Main.OBJ_WATER) {
        tmpx = tmpx - 2;
        tmpy = tmpy - 1;
        tmpz = GetWaterOrder((int)x, (int)y, (int)z);
      } else if (type == Main.OBJ_WATERFALL) {
        tmpx = tmpx - 2;
        tmpy = tmpy - 1;
        tmpz = GetWaterFallOrder((int)x, (int)y, (int)z, posIndex);
      } else if (type == Main.OBJ_CHARA) {
        // Characters pass their float position, which GetCharaOrder rounds to a cell before
        // computing the depth.
        tmpz = GetCharaOrder(x, y, z); // 切り捨て実行前に
      } else if (type == Main.OBJ_ENTER) {
        tmpx = tmpx - 2;
        tmpy = tmpy - 1;
        tmpz = GetEnterOrder((int)x, (int)y, (int)z);
      } else if (type == Main.OBJ_SANPO) {
        tmpx = tmpx - 2;
        tmpy = tmpy - 1;
        tmpz = GetEnterOrder((int)x, (int)y, (int)z);
      } else if (type == Main.OBJ_CURSOR) {
        tmpx = tmpx - 2;
        tmpy = tmpy - 1;
        tmpz = GetCursorOrder((int)x, (int)y, (int)z);
      } else if (type == Main.OBJ_OVERLAP) {
        // Overlap objects ignore map position and use one fixed z close to 0.
        tmpz = OVERLAP_WORLD_Z;
      } else {
        tmpz = GetNormalOrder((int)x, (int)y, (int)z);
      }

      // Smaller z sorts in front, as GetTapObjectInfo also assumes when it keeps the smallest z as
      // the nearest hit.
      return new Vector3(tmpx, tmpy, tmpz);
    }

    /// <summary>
    /// マップの座標をゲームの座標に変換する
    /// </summary>
    public static Vector3 MapToGame(int x, int y, int z) {
      // Map and game coordinates share the same axes; only the integer type differs.
      return new Vector3(x, y, z);
    }

    //2次元に変換
    Vector2 ScreenToWorld2(int x, int y) {
      // Maps a screen pixel to a world point: the offset from the screen centre divided by the
      // current pixels per unit, added to the camera position. For example, on a 1080 px wide
      // screen at 24 pixels per unit, x = 1140 lies (1140 − 540) / 24 = 25 units right of the
      // camera.
      int ppu = (int)(PPU * scale);

      float cameraX = ((float)(x - Screen.width / 2)) / ppu;
      float cameraY = ((float)(y - Screen.height / 2)) / ppu;
      float mappingX = mainCamera.transform.position.x + cameraX;
      float mappingY = mainCamera.transform.position.y + cameraY;
      return new Vector2(mappingX, mappingY);
    }

    //2次元を3次元に変換
    public Vector3 ScreenToMap(int x, int y, int z) {
      // Inverts the isometric projection at a given height. Because world y includes z, z is
      // subtracted from world y first. Then x = (wx/2 + wy) / 2 and y = (wy − wx/2) / 2, and
      // GameToMap rounds x and y to the nearest cell.
      int ppu = (int)(PPU * scale);

      float cameraX = ((float)(x - Screen.width / 2)) / ppu;
      float cameraY = ((float)(y - Screen.height / 2)) / ppu - z;
      float mappingX = mainCamera.transform.position.x + cameraX;
      float mappingY = mainCamera.transform.position.y + cameraY;
      // Worked example: world (4, 6) at z 2 gives wy 4 and xr 2, so x = (4 + 2) / 2 = 3 and y = (4
      // − 2) / 2 = 1. That returns cell (3, 1, 2), which GameToWorld sends back to world x 4 and y
      // 6.
      float xr = mappingX / 2;
      float gameX = mappingX + (mappingY - xr);
      float yr = mappingY - (mappingY - xr) / 2;
      return GameToMap(gameX / 2, mappingY - yr, z);
    }

    /// <summary>
    /// Like ScreenToMap, but it first snaps the world point onto the lattice of tile positions, so
    /// the resulting x and y come out whole before rounding.
    /// </summary>
    Vector3 TapScreenToMap(int x, int y, int z) {
      int ppu = (int)(PPU * scale);

      float cameraX = ((float)(x - Screen.width / 2)) / ppu;
      float cameraY = ((float)(y - Screen.height / 2)) / ppu - z;
      float mappingX = mainCamera.transform.position.x + cameraX;
      float mappingY = mainCamera.transform.position.y + cameraY;
      // cRange is world x snapped to an even value; for example, 3.2 becomes floor(2.1) × 2 = 4.
      float cRange = (float)Math.Floor((mappingX + 1) / 2) * 2;
      // Whether cRange / 2 is even or odd decides whether world y snaps to an even or an odd
      // value. With both halves of the same parity, (cRange/2 + y) and (y − cRange/2) are even.
      // For example, cRange 4 has half 2, which is even, so y 4.7 snaps to 4 and the cell is (3,
      // 1).
      if ((((int)cRange) >> 1 & 1) == 0) { // 偶数
        mappingY = (float)Math.Floor((mappingY + 1) / 2) * 2;
      } else { // 奇数
        mappingY = (float)Math.Floor(mappingY / 2) * 2 + 1;
      }
      float xr = cRange / 2;
      float gameX = cRange + (mappingY - xr);
      float yr = mappingY - (mappingY - xr) / 2;
      return GameToMap(gameX / 2, mappingY - yr, z);
    }

    /// <summary>
    /// 切り捨てして、マップの座標をワールド座標に変換する
    /// </summary>
    public static Vector3 MapToWorld(int x, int y, int z, int type, short posIndex = 0) {
      // Always goes through MapToGame, so map positions are projected exactly like game positions.
      Vector3 gamePos = MapToGame(x, y, z);
      return GameToWorld(gamePos.x, gamePos.y, gamePos.z, type, posIndex);
    }

    /// <summary>
    /// Depth key for a cell: (x + y) · 40 + (39 − z), divided by 128. Cells further back (larger x
    /// + y) sort behind, and higher cells sort in front. For example, (3, 1, 2) gives (4 · 40 + 37)
    /// / 128 ≈ 1.539.
    /// </summary>
    static float GetNormalOrder(int x, int y, int z) {
      return (float)((y + x) * MAP_SIZE_Z + (MAP_SIZE_Z - 1 - z) - 0) / 128;
    }

    /// <summary>
    /// Each variant shifts the key by less than 1 before the division, so it only reorders items in
    /// the same cell and height. Nearest first: cursor −0.2, waterfalls at posIndex 3 and 4 (−0.16
    /// and −0.15), characters −0.14, ground −0.1, water −0.03, enter −0.025, waterfalls at posIndex
    /// 1 and 2 (−0.02 and −0.01), normal 0, rect +0.1.
    /// </summary>
    static float GetCursorOrder(int x, int y, int z) {
      return (float)((y + x) * MAP_SIZE_Z + (MAP_SIZE_Z - 1 - z) - 0.2f) / 128;
    }
    static float GetGroundOrder(int x, int y, int z) {
      return (float)((y + x) * MAP_SIZE_Z + (MAP_SIZE_Z - 1 - z) - 0.1f) / 128;
    }

    static float GetWaterOrder(int x, int y, int z) {
      return (float)((y + x) * MAP_SIZE_Z + (MAP_SIZE_Z - 1 - z) - 0.03f) / 128;
    }

    static float GetWaterFallOrder(int x, int y, int z, short posIndex) {
      // Waterfall pieces with posIndex 1–4 get their own offsets; any other posIndex uses 0.1, the
      // same as ground.
      float value = 0.1f;
      if (posIndex == 2) {
        value = 0.01f;
      } else if (posIndex == 1) {
        value = 0.02f;
      } else if (posIndex == 4) {
        value = 0.15f;
      } else if (posIndex == 3) {
        value = 0.16f;
      }
      return (float)((y + x) * MAP_SIZE_Z + (MAP_SIZE_Z - 1 - z) - value) / 128;
    }

    static float GetEnterOrder(int x, int y, int z) {
      return (float)((y + x) * MAP_SIZE_Z + (MAP_SIZE_Z - 1 - z) - 0.025f) / 128;
    }

    static float GetCharaOrder(float x, float y, float z) {
      // Rounding first makes a character between cells sort like an item on its nearest cell, with
      // z floored.
      Vector3 v = GameToMap(x, y, z);
      x = v.x;
      y = v.y;
      z = v.z;
      return (float)((float)((x + y) * MAP_SIZE_Z + (MAP_SIZE_Z - 1 - z)) - 0.14f) / 128;
    }

    /// <summary>
    /// Rects are pushed behind the normal objects of the same cell.
    /// </summary>
    static float GetRectOrder(int x, int y, int z) {
      return (float)((y + x) * MAP_SIZE_Z + (MAP_SIZE_Z - 1 - z) + 0.1f) / 128;
    }

    /// <summary>
    /// 画像を表示するか
    /// </summary>
    public static bool CheckChipImg(int cx, int cy, int cz, int wz) {
      // Decides which chips of an object carry a sprite: bottom-layer chips on the x = 0 or y = 0
      // edge, and top-layer chips with x and y above 0. For a 2×2×3 object that is (0,0), (1,0)
      // and (0,1) at z 0 and (1,1) at z 2, with none in the middle layer. For a one-layer object
      // both rules apply to the same layer, so every chip is drawn.
      if ((cz == 0 && (cx == 0 || cy == 0)) || (cz == wz - 1 && cx > 0 && cy > 0)) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// マップオブジェクトのマップ座標を計算して返す
    /// </summary>
    Vector3 GetMapPos(int mx, int my, int mz, int cx, int cy, int cz) {
      // Adds a chip offset to a cell position; RemoveMapObject passes negated offsets to get back
      // to the origin.
      return new Vector3(mx + cx, my + cy, mz + cz);
    }

    /// <summary>
    /// x,y,zの位置にGround（地面）タイルがあるかどうかを判定する
    /// </summary>
    /// <param name="x">X軸の座標値を持つ変数</param>
    /// <param name="y">Y軸の座標値を持つ変数</param>
    /// <param name="z">Z軸の座標値を持つ変数</param>
    public bool isGround(int x, int y, int z) {
      // Out-of-range coordinates and empty cells both count as not ground.
      if ((x < 0 || MAP_SIZE_X <= x)
        || (y < 0 || MAP_SIZE_Y <= y)
        || (z < 0 || MAP_SIZE_Z <= z)) {
        return false;
      }
      int mci = x + y * MAP_SIZE_X + z * MAP_SIZE;
      MapChip mapChip = mapChips[mci];
      if (mapChip == null) {
        return false;
      }
      return mapChip.isGround();
    }

    public bool isGroundStep(int x, int y, int z) {
      if ((x < 0 || MAP_SIZE_X <= x)
        || (y < 0 || MAP_SIZE_Y <= y)
        || (z < 0 || MAP_SIZE_Z <= z)) {
        return false;
      }
      int mci = x + y * MAP_SIZE_X + z * MAP_SIZE;
      MapChip mapChip = mapChips[mci];
      if (mapChip == null) {
        return false;
      }
      return mapChip.isGroundStep();
    }

    /// <summary>
    /// x,y,zの位置にマップオブジェクトがあるかどうか（マップ外はtrue）
    /// </summary>
    /// <param name="x">X軸の座標値を持つ変数</param>
    /// <param name="y">Y軸の座標値を持つ変数</param>
    /// <param name="z">Z軸の座標値を持つ変数</param>
    public bool isExist(int x, int y, int z, bool ignoreWaterSrc = false) {
      // The border counts as occupied, so callers treat everything outside the map as blocked.
      // With ignoreWaterSrc, a water source does not count as occupying its cell.
      if ((x < 0 || MAP_SIZE_X <= x)
        || (y < 0 || MAP_SIZE_Y <= y)
        || (z < 0 || MAP_SIZE_Z <= z)) {
        return true;
      }
      int index = x + y * MAP_SIZE_X + z * MAP_SIZE_X * MAP_SIZE_Y;
      MapObject mo = mapChips[index].mo;
      if (ignoreWaterSrc) {
        return mo != null && !mo.isWaterSrc();
      } else {
        return mo != null;
      }
    }

    /// <summary>
    /// x,y,zの位置にmoを配置する
    /// </summary>
    public void PutMapObject(MapObject mo, int x, int y, int z, byte anim = 0, int pbi = 0) {
      // Writes object mo into every cell of its wx × wy × wz footprint with (x, y, z) as the
      // origin. A visible chip gets a sprite object; ground and sea chips update visibility. A
      // null object, or a footprint that would leave the map, writes nothing.
      if (mo == null) {
        return;
      }

      // The whole footprint must fit; for example, a 4-wide object at x 29 would need 29 + 4 = 33
      // > 32 columns and is rejected.
      if (x < 0
        || x + mo.wx > Main.MAP_SIZE_X
        || y < 0
        || y + mo.wy > Main.MAP_SIZE_Y
        || z < 0
        || z + mo.wz > Main.MAP_SIZE_Z
        ) {
        return;
      }

      for (int cz = 0; cz < mo.wz; cz++) {
        for (int cy = 0; cy < mo.wy; cy++) {
          for (int cx = 0; cx < mo.wx; cx++) {
            Vector3 tpos = GetMapPos(x, y, z, cx, cy, cz);
            // The index of the target cell follows the x + y·32 + z·1024 layout.
            int mci = (int)(tpos.x + tpos.y * MAP_SIZE_X + tpos.z * MAP_SIZE);
            MapChip mc = mapChips[mci];
            if (mc != null) {
              // The cell is cleared before it is overwritten, and each cell keeps its own offsets
              // so removal can later find the origin.
              mc.Clear();
              mc.cx = (byte)cx;
              mc.cy = (byte)cy;
              mc.cz = (byte)cz;
              // pbi is stored as a byte, and RemoveMapObject returns the first nonzero value it
              // finds so a moved building keeps its entry.
              mc.pbi = (byte)pbi;
              mc.mo = mo;
              // Only chips that CheckChipImg marks as visible get a sprite object; the rest hold
              // data only.
              if (CheckChipImg(cx, cy, cz, mo.wz)) {
                // The sprite is assigned on the shared prefab and then cloned. The key must be in
                // mapSprites, or the lookup throws KeyNotFoundException.
                SpriteRenderer sr_mo = moPrefab.GetComponent<SpriteRenderer>();
                string key = "" + mo.type + "_" + mo.number + "_" + mo.direction + "_" + anim + "_" + cx + "_" + cy + "_" + cz;
                sr_mo.sprite = mapSprites[key];
                GameObject cloneObj = GameObject.Instantiate(moPrefab);
                // The clone is placed with ground ordering for its cell.
                cloneObj.transform.position = MapToWorld((int)tpos.x, (int)tpos.y, (int)tpos.z, Main.OBJ_GROUND);
                // Chips above the bottom layer are raised one world unit.
                if (cz > 0) {
                  cloneObj.transform.position = cloneObj.transform.position + new Vector3(0, 1, 0);
                }
                cloneObj.SetActive(true);
                mc.go = cloneObj;
              }
              // Putting a ground or sea chip lets MapManager update which cells are visible.
              if (mc.isGroundSea()) {
                MapManager.SetVisibleByPut((int)tpos.x, (int)tpos.y, (int)tpos.z);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Removes the object only when the cell holds ground, sea or a step, so a delete tap on empty
    /// space cannot take out buildings.
    /// </summary>
    public void RemoveGroundStepObject(int x, int y, int z) {
      if (x < 0 || x >= Main.MAP_SIZE_X || y < 0 || y >= Main.MAP_SIZE_Y || z < 0 || z >= Main.MAP_SIZE_Z) {
        return;
      }
      int mci = x + y * MAP_SIZE_X + z * MAP_SIZE_X * MAP_SIZE_Y;
      if (!mapChips[mci].isGroundSeaStep()) {
        return;
      }
      RemoveMapObject(mci);
    }

    /// <summary>
    /// Out-of-range coordinates return 0, the same value as finding no object.
    /// </summary>
    public int RemoveMapObject(int x, int y, int z) {
      if (x < 0 || x >= Main.MAP_SIZE_X || y < 0 || y >= Main.MAP_SIZE_Y || z < 0 || z >= Main.MAP_SIZE_Z) {
        return 0;
      }
      int mci = x + y * MAP_SIZE_X + z * MAP_SIZE_X * MAP_SIZE_Y;
      return RemoveMapObject(mci);
    }

    /// <summary>
    /// Clears the whole object covering cell mci, starting from its origin, and returns the first
    /// nonzero pbi among the cleared chips, or 0.
    /// </summary>
    public int RemoveMapObject(int mci) {
      // 削除したオブジェクトの配置建物インデックスを返す
      int pbi = 0;
      MapChip mapChip = mapChips[mci];
      if (mapChip == null) {
        return pbi;
      }
      MapObject mo = mapChip.mo;
      if (mo == null) {
        return pbi;
      }
      // Decodes the index back into coordinates; for example, 1091 gives x = 1091 % 32 = 3, y = 34
      // % 32 = 2 and z = 1091 / 1024 = 1.
      int x = mci % MAP_SIZE_X;
      int y = mci / MAP_SIZE_X % MAP_SIZE_Y;
      int z = mci / MAP_SIZE_X / MAP_SIZE_Y;
      // Subtracting the chip's stored offsets gives the object's origin cell.
      Vector3 originPos = GetMapPos(x, y, z, -mapChip.cx, -mapChip.cy, -mapChip.cz);
      for (int cz = 0; cz < mo.wz; cz++) {
        for (int cy = 0; cy < mo.wy; cy++) {
          for (int cx = 0; cx < mo.wx; cx++) {
            Vector3 tpos = GetMapPos((int)originPos.x, (int)originPos.y, (int)originPos.z, cx, cy, cz);
            // Footprint cells outside the map are skipped instead of indexed.
            if (tpos.x < 0 || MAP_SIZE_X <= tpos.x
            || tpos.y < 0 || MAP_SIZE_Y <= tpos.y
            || tpos.z < 0 || MAP_SIZE_Z <= tpos.z) {
              continue;
            }

            int delMci = (int)tpos.x + (int)tpos.y * MAP_SIZE_X + (int)tpos.z * MAP_SIZE;
            MapChip mc = mapChips[delMci];
            // Ground and sea chips update visibility as they go.
            if (mc != null && mc.mo != null) {
              if (mc.isGroundSea()) {
                MapManager.SetVisibleByRemove((int)tpos.x, (int)tpos.y, (int)tpos.z);
              }
              if (pbi == 0) { // 最初の1つだけ
                pbi = mc.pbi;
              }
              mc.Clear();
            }
          }
        }
      }
      // PutMapObject and write mode use the returned building index to re-point the moved
      // building.
      return pbi;
    }

    /// <summary>
    /// マップx,y軸移動
    /// </summary>
    public void SlideMap(int x, int y, int z) {
      // x軸方向に移動できる量を、端にあるオブジェクト（入り口・散歩先・魔獣も）から算出する
      if (x > 0) {
        // First the requested shift is reduced so nothing on the leading edge falls off. Columns
        // are scanned inward from the edge the map moves toward, and the first column holding an
        // object, or where MapManager.isStandAt is true, sets the allowed shift. For example, a
        // request of x = 3 with column 31 empty and column 30 occupied stops at ix = 1, so the map
        // moves one column.
        bool found = false;
        for (int ix = 0; ix < x && !found; ix++) {
          for (int iy = 0; iy < MAP_SIZE_Y && !found; iy++) {
            for (int mz = 0; mz < MAP_SIZE_Z && !found; mz++) {
              int mci = MAP_SIZE_X - 1 - ix + iy * MAP_SIZE_X + mz * MAP_SIZE_X * MAP_SIZE_Y;
              if (mapChips[mci].mo != null || MapManager.isStandAt(mci)) {
                x = ix;
                found = true;
              }
            }
          }
        }
      } else if (x < 0) {
        // Negative shifts are scanned from the x = 0 edge using the absolute value, and the sign
        // is restored afterwards.
        x = x * -1;
        bool found = false;
        for (int ix = 0; ix < x && !found; ix++) {
          for (int iy = 0; iy < MAP_SIZE_Y && !found; iy++) {
            for (int mz = 0; mz < MAP_SIZE_Z && !found; mz++) {
              int mci = ix + iy * MAP_SIZE_X + mz * MAP_SIZE_X * MAP_SIZE_Y;
              if (mapChips[mci].mo != null || MapManager.isStandAt(mci)) {
                x = ix;
                found = true;
              }
            }
          }
        }
        x = x * -1;
      }

      // y軸方向に移動できる量を、端にあるオブジェクト（入り口・散歩先・魔獣も）から算出する
      if (y > 0) {
        // The y shift is limited the same way, scanning rows from the edge it moves toward.
        bool found = false;
        for (int iy = 0; iy < y && !found; iy++) {
          for (int ix = 0; ix < MAP_SIZE_X && !found; ix++) {
            for (int mz = 0; mz < MAP_SIZE_Z && !found; mz++) {
              int mci = ix + (MAP_SIZE_X - 1 - iy) * MAP_SIZE_X + mz * MAP_SIZE_X * MAP_SIZE_Y;
              if (mapChips[mci].mo != null || MapManager.isStandAt(mci)) {
                y = iy;
                found = true;
              }
            }
          }
        }
      } else if (y < 0) {
        y = y * -1;
        bool found = false;
        for (int iy = 0; iy < y && !found; iy++) {
          for (int ix = 0; ix < MAP_SIZE_X && !found; ix++) {
            for (int mz = 0; mz < MAP_SIZE_Z && !found; mz++) {
              int mci = ix + iy * MAP_SIZE_X + mz * MAP_SIZE_X * MAP_SIZE_Y;
              if (mapChips[mci].mo != null || MapManager.isStandAt(mci)) {
                y = iy;
                found = true;
              }
            }
          }
        }
        y = y * -1;
      }

      UnityEngine.Debug.Log("x = " + x + " y = " + y);

      // マップのスライド
      // 移動方向の先から順に移動させる
      if (x > 0) {
        // Cells are moved starting at the edge the map moves toward, so each source is read before
        // anything overwrites it.
        for (int mx = 0; mx < MAP_SIZE_X - x; mx++) {
          for (int my = 0; my < MAP_SIZE_Y; my++) {
            for (int mz = 0; mz < MAP_SIZE_Z; mz++) {
              int mci = MAP_SIZE_X - 1 - mx - x + my * MAP_SIZE_X + mz * MAP_SIZE_X * MAP_SIZE_Y;
              // Move is called on the source cell with the destination cell x cells further along
              // and the destination coordinates.
              mapChips[mci].Move(mapChips[mci + x], MAP_SIZE_X - 1 - mx, my, mz);
            }
          }
        }
      } else if (x < 0) {
        x = x * -1;
        for (int mx = 0; mx < MAP_SIZE_X - x; mx++) {
          for (int my = 0; my < MAP_SIZE_Y; my++) {
            for (int mz = 0; mz < MAP_SIZE_Z; mz++) {
              int mci = x + mx + my * MAP_SIZE_X + mz * MAP_SIZE_X * MAP_SIZE_Y;
              // For a negative shift the order runs from the x = 0 side, which again reads each
              // source before it is overwritten.
              mapChips[mci].Move(mapChips[mci - x], mx, my, mz);
            }
          }
        }
        x = x * -1;
      }

      // y軸方向のスライド
      if (y > 0) {
        for (int my = 0; my < MAP_SIZE_Y - y; my++) {
          for (int mx = 0; mx < MAP_SIZE_X; mx++) {
            for (int mz = 0; mz < MAP_SIZE_Z; mz++) {
              int mci = mx + (MAP_SIZE_X - 1 - my - y) * MAP_SIZE_X + mz * MAP_SIZE_X * MAP_SIZE_Y;
              mapChips[mci].Move(mapChips[mci + y * MAP_SIZE_X], mx, MAP_SIZE_X - 1 - my, mz);
            }
          }
        }
      } else if (y < 0) {
        y = y * -1;
        for (int my = 0; my < MAP_SIZE_Y - y; my++) {
          for (int mx = 0; mx < MAP_SIZE_X; mx++) {
            for (int mz = 0; mz < MAP_SIZE_Z; mz++) {
              int mci = mx + (my + y) * MAP_SIZE_X + mz * MAP_SIZE_X * MAP_SIZE_Y;
              mapChips[mci].Move(mapChips[mci - y * MAP_SIZE_X], mx, my, mz);
            }
          }
        }
        y = y * -1;
      }

      // When anything moved, the other managers shift by the same (x, y), always with z 0, and
      // cached visibility, rects and animations are rebuilt.
      if (x != 0 || y != 0) {
        WaterManager.MoveWaterSrc(x, y, 0);
        CharacterManager.MoveAll(x, y, 0);
        EnterManager.Move(x, y, 0);
        SanpoManager.Move(x, y, 0);
        // Only buildings with level above 0 have their cell index shifted, so entries zeroed by a
        // delete stay where they were.
        foreach (PutBuilding pb in PutBuildingManager.putBuildings) { // 配置建物の位置もずらす
          if (pb.level > 0) {
            pb.mci += x + y * MAP_SIZE_X;
          }
        }
        AnimationManager.ClearAnimationTargets();
        ShrineManager.Move(x, y, 0, this);
        MapManager.InitVisibles();
        MapRect.SetRectsZ(baseZ);
        // The remembered selection cell moves with the map so a following write tap still finds
        // the object.
        if (selectedMapChipIndex >= 0) {
          int msx = selectedMapChipIndex % MAP_SIZE_X;
          int msy = selectedMapChipIndex / MAP_SIZE_X % MAP_SIZE_Y;
          int msz = selectedMapChipIndex / MAP_SIZE_X / MAP_SIZE_Y;
          selectedMapChipIndex = msx + x + (msy + y) * MAP_SIZE_X + msz * MAP_SIZE_X * MAP_SIZE_Y;
        }
      }
    }

    /// <summary>
    /// Finds what a tap at screen (x, y) hits, looking only at things at height minZ or above. The
    /// nearest character, the first map chip along the tap line, the entrance and the walk
    /// destination each get a depth, the world z of the hit. The smallest depth wins, and ties go
    /// in the order character, map chip, entrance, walk destination. null means nothing was hit.
    /// </summary>
    public TapObjectInfo GetTapObjectInfo(int x, int y, int minZ = 0) {
      TapObjectInfo rtn = null;
      // Characters, the entrance and the walk destination are hit-tested against this world point;
      // map chips use TapScreenToMap per height instead.
      Vector2 w = ScreenToWorld2(x, y);
      // MaxValue marks a candidate with no hit.
      float groundOrder = Single.MaxValue;
      float charaOrder = Single.MaxValue;

      // 最も手前にあるキャラを探す
      Character chara = null;
      // Characters in the rect action, the two yasha types and those below minZ are skipped. Among
      // the rest, a character is hit when the point is within 1.5 units left or right of its
      // sprite, 1 unit below or 2 units above; of those, the one with the smallest z is kept.
      foreach (Character c in CharacterManager.characters.Values) {
        if (c.actionType == Character.ACTION_RECT) {
          continue;
        }
        if (c.charaType == Character.STAFF_OTHER_YASHA || c.charaType == Character.BEAST_OTHER_YASHA) {
          continue;
        }
        if (c.gamePos.z < minZ) {
          continue;
        }
        if (c.go.transform.position.z >= charaOrder) {
          continue;
        }
        float x2 = c.go.transform.position.x;
        float y2 = c.go.transform.position.y;
        if (!(x2 - 1.5f < w.x && w.x < x2 + 1.5f && y2 - 1.0f < w.y && w.y < y2 + 2.0f)) {
          continue;
        }
        chara = c;
        charaOrder = chara.go.transform.position.z;
      }
      if (chara != null) {
        Debug.Log("キャラ number:" + chara.number + " direction:" + chara.direction + " detailNo:" + chara.detailNo);
      }
      MapChip chip = null; // タップしたマップチップ
      Vector3 mapPos = new Vector3();
      float mapObjectOrder = Single.MaxValue;
      // Chips are searched from the top layer down. At each height the tap is projected onto that
      // layer, and the first ground, sea or step chip ends the search with its depth recorded. The
      // first tappable chip also ends it and becomes the hit.
      for (int z = MAP_SIZE_Z - 1; z >= minZ; z--) {
        mapPos = TapScreenToMap(x, y, z);
        if (mapPos.x < 0 || MAP_SIZE_X <= mapPos.x || mapPos.y < 0 || MAP_SIZE_Y <= mapPos.y) {
          continue;
        }
        int mci = (int)mapPos.x + (int)mapPos.y * MAP_SIZE_X + (int)mapPos.z * MAP_SIZE_X * MAP_SIZE_Y;
        // 地面にぶつかったところで、チップ探索を終了する
        if (mapChips[mci].isGroundSeaStep()) {
          // The ground hit is not returned as a target; its depth only blocks candidates that lie
          // behind it.
          groundOrder = GetGroundOrder((int)mapPos.x, (int)mapPos.y, (int)mapPos.z);
          break;
        } else if (mapChips[mci].isTappableObject(true)) {
          chip = mapChips[mci];
          // A chip's depth uses the ground key of its cell, not the depth of its sprite object.
          mapObjectOrder = GetGroundOrder((int)mapPos.x, (int)mapPos.y, (int)mapPos.z);
          Debug.Log("マップオブジェクト type:" + chip.mo.type + " number:" + chip.mo.number + " direction:" + chip.mo.direction);
          break;
        }
      }
      // Without a chip hit, mapPos goes back to the origin so a position from the last layer
      // searched is not reported.
      if (chip == null) {
        mapPos = new Vector3();
      }

      float enterOrder = Single.MaxValue;
      // The entrance and walk destination are hit inside a 2 × 2 world box that starts 1 unit
      // right of their object position, and only when they are active and at height minZ or above.
      if (EnterManager.go.activeSelf && EnterManager.mapPos.z >= minZ) {
        float x2 = EnterManager.go.transform.position.x;
        float y2 = EnterManager.go.transform.position.y;
        if (x2 + 1 < w.x && w.x < x2 + 3 && y2 + 0 < w.y && w.y < y2 + 2) {
          enterOrder = EnterManager.go.transform.position.z;
          Debug.Log("入り口 direction:" + EnterManager.direction);
        }
      }

      float sanpoOrder = Single.MaxValue;
      if (SanpoManager.go.activeSelf && SanpoManager.mapPos.z >= minZ) {
        float x2 = SanpoManager.go.transform.position.x;
        float y2 = SanpoManager.go.transform.position.y;
        if (x2 + 1 < w.x && w.x < x2 + 3 && y2 + 0 < w.y && w.y < y2 + 2) {
          sanpoOrder = SanpoManager.go.transform.position.z;
          Debug.Log("散歩先 direction:" + SanpoManager.direction);
        }
      }

      // If only the ground blocked something nearer than every candidate, the object is still
      // created with no target set. NormalModeUpdate and BattleModeUpdate then take their
      // empty-tap branch.
      if (charaOrder != Single.MaxValue || mapObjectOrder != Single.MaxValue || enterOrder != Single.MaxValue || sanpoOrder != Single.MaxValue) {
        rtn = new TapObjectInfo(null, null, new Vector3(), -1, false, false);
        if (charaOrder <= mapObjectOrder && charaOrder <= enterOrder && charaOrder <= groundOrder && charaOrder <= sanpoOrder) {
          Debug.Log("キャラ優先");
          rtn.chara = chara;
        } else if (mapObjectOrder <= enterOrder && mapObjectOrder <= charaOrder && mapObjectOrder <= groundOrder && mapObjectOrder <= sanpoOrder) {
          Debug.Log("マップオブジェクト優先");
          rtn.mc = chip;
          rtn.mapPos = mapPos;
          // A water source also records its index so delete mode can remove it through
          // WaterManager.
          if (chip.mo.isWaterSrc()) {
            rtn.waterSrcIndex = WaterManager.GetWaterSrcIndex((int)mapPos.x, (int)mapPos.y, (int)mapPos.z);
          }
        } else if (enterOrder <= mapObjectOrder && enterOrder <= charaOrder && enterOrder <= groundOrder && enterOrder <= sanpoOrder) {
          Debug.Log("入り口優先");
          rtn.isEnter = true;
        } else if (sanpoOrder <= mapObjectOrder && sanpoOrder <= charaOrder && sanpoOrder <= groundOrder && sanpoOrder <= enterOrder) {
          Debug.Log("散歩先優先");
          rtn.isSanpo = true;
        }
      }

      return rtn;
    }

    /// <summary>
    /// Delete, slide and point each get their own tint on the cursor; write and any other mode
    /// leave it white.
    /// </summary>
    public void ChangeRectCursorColor(GameObject go, int currentDrawMode) {
      SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
      float r;
      float g;
      float b;
      if (currentDrawMode == DRAW_MODE_DELETE) {
        r = 0;
        g = 1;
        b = 0.6627451f;
      } else if (currentDrawMode == DRAW_MODE_SLIDE) {
        r = 0;
        g = 0;
        b = 1;
      } else if (currentDrawMode == DRAW_MODE_POINT) {
        r = 0.5f;
        g = 0;
        b = 1.0f;
      } else {
        r = 1;
        g = 1;
        b = 1;
      }
      sr.color = new Color(r, g, b, 1);
    }

    public void OnClickUploadBtn(byte type, byte number, byte direction, byte anim, byte wx, byte wy, byte wz) {
      // Opens a browser at HOST with the chip's type, number, direction, animation frame and size
      // as query parameters.
      Application.OpenURL(HOST + "/input?" + "type=" + type + "&number=" + number + "&direction=" + direction + "&anim=" + anim + "&wx=" + wx + "&wy=" + wy + "&wz=" + wz);
    }

    public async void OnClickReloadBtn(MapObject mo, byte anim) {
      await ReloadSprite(mo, anim);
    }

    void Quit() {
    }

    /// <summary>
    /// Sizes the picker to 312 × 252 and centres it on screen, with integer division for the
    /// offsets. It then adds 20 plates in 4 rows of 5, numbered 1 to 20 left to right and top to
    /// bottom.
    /// </summary>
    void InitMapSelector(GameObject mapSelector) {
      RectTransform rect = mapSelector.GetComponent<RectTransform>();
      rect.sizeDelta = new Vector2(MAP_SELECTOR_WIDTH, MAP_SELECTOR_HEIGHT);
      rect.position = new Vector3((Screen.width - MAP_SELECTOR_WIDTH) / 2, (Screen.height - MAP_SELECTOR_HEIGHT) / 2, 0);
      int number = 1;
      for (int py = 0; py < 4; py++) {
        for (int px = 0; px < 5; px++) {
          // Plates sit 60 px apart starting at x 12. Rows are at y = 252 − 60 − 60·py, which gives
          // 192, 132, 72 and 12.
          float pmx = 12 + (px * 60);
          float pmy = MAP_SELECTOR_HEIGHT - (60 + (py * 60));
          GameObject plateObject = Instantiate(mapNumberPlatePrefab);
          RectTransform plateRect = plateObject.GetComponent<RectTransform>();
          plateRect.SetParent(mapSelector.transform);
          plateRect.sizeDelta = new Vector2(48, 48);
          plateRect.localPosition = new Vector3(pmx, pmy, 0);
          // Each plate calls OnClickMapNumber with its own number.
          MapNumberListener listener = plateObject.GetComponent<MapNumberListener>();
          listener.func = OnClickMapNumber;
          listener.number = number;
          GameObject textObject = Instantiate(mapNumberTextPrefab);
          // This name is what StartSelectMapMode and OnClickMapNumber look up to recolour the
          // current map's label.
          textObject.name = "map_number_" + number;
          Text text = textObject.GetComponent<Text>();
          text.text = "" + number;
          text.color = new Color(50 / 255f, 50 / 255f, 50 / 255f);
          RectTransform textRect = textObject.GetComponent<RectTransform>();
          textRect.SetParent(plateObject.transform);
          textRect.localPosition = new Vector3(-1, 0, 0);
          number++;
        }
      }
    }

    /// <summary>
    /// Hides the normal, edit and cursor panels, stops the characters and opens the storage screen;
    /// StorageModeUpdate handles the screen from then on.
    /// </summary>
    public void StartStorageMode() {
      currentMode = STORAGE_MODE;

      UiManager.EndParts(UiManager.RIGHT_UP_PARTS);
      UiManager.EndParts(UiManager.LEFT_UP_DOWN_PARTS);
      UiManager.EndParts(UiManager.RIGHT_DOWN_PARTS);
      UiManager.EndParts(UiManager.EDIT_RIGHT_PARTS);
      UiManager.EndParts(UiManager.EDIT_LEFT_PARTS);
      UiManager.EndParts(UiManager.EDIT_RECT_CURSOR_CENTER);
      UiManager.EndParts(UiManager.EDIT_OP_PARTS);
      UiManager.EndParts(UiManager.RECT_CURSOR_CENTER);

      CharacterManager.Stop();
      StorageManager.StartParts();
    }

    public void EndStorageMode() {

      StorageManager.EndParts();
    }

    /// <summary>
    /// Saves the game time and UTC clock so EndBattleMode can restore ssTime to real elapsed time.
    /// It copies battleSpeed into gameSpeed, so battle steps run faster, and sets the enemy from
    /// the event's level, or from the shrine level when eventNumber is 0.
    /// </summary>
    public void StartBattleMode(int eventNumber = 0) {
      currentMode = BATTLE_MODE;
      ssBattleTime = ssTime;
      battleDateTime = DateTime.UtcNow;
      gameSpeed = battleSpeed;

      UiManager.EndParts(UiManager.RIGHT_UP_PARTS);
      UiManager.EndParts(UiManager.LEFT_UP_DOWN_PARTS);
      UiManager.EndParts(UiManager.RIGHT_DOWN_PARTS);
      UiManager.EndParts(UiManager.RECT_CURSOR_CENTER);

      UiManager.StartParts(UiManager.BATTLE_RIGHT_UP_PARTS);
      UiManager.StartParts(UiManager.BATTLE_RIGHT_DOWN_PARTS);

      WorkerManager.ClearTimePlate();
      WorshiperManager.DeleteAll();

      BattleManager.StartStaffToBattle();
      BattleManager.InitBattleData(eventNumber);
      // eventNumber 0 means a normal battle at the shrine level.
      int level = eventNumber > 0 ? FlagManager.GetEventLevel(eventNumber) : BaseInfoManager.jinjaLv;
      BattleManager.InitEnemyLife(level, eventNumber);
      BattleManager.EnterEnemy(BattleManager.GetEnemyIndex(BattleManager.enemyLevel, eventNumber));
    }

    public void EndBattleMode() {
      // The battle's length comes from the wall clock, and a negative gap (a clock set back)
      // counts as 0.
      TimeSpan diff = DateTime.UtcNow - battleDateTime;
      double sec = (diff.TotalSeconds >= 0 ? diff.TotalSeconds : 0);
      // The extra steps run at battle speed are discarded. For example, a battle lasting 60 real
      // seconds leaves ssTime at its start value plus 60, however fast the steps ran.
      ssTime = ssBattleTime + sec;
      Debug.Log("battle sec = " + sec);
      // Normal speed comes back before the battle units are removed and the staff are returned.
      gameSpeed = 1;

      BattleManager.DeleteEnemyAll();
      BattleManager.DeleteBeastAll();
      BattleManager.ReturnStaffFromBattle();

      battleLevelUpPlate.SetActive(false);

      UiManager.EndParts(UiManager.BATTLE_RIGHT_UP_PARTS);
      UiManager.EndParts(UiManager.BATTLE_RIGHT_DOWN_PARTS);
    }

    /// <summary>
    /// Like StartStorageMode, but it leaves the right-up panel open and adds the staff list's
    /// blocking plate.
    /// </summary>
    public void StartStaffMode() {
      currentMode = STAFF_MODE;
      UiManager.EndParts(UiManager.LEFT_UP_DOWN_PARTS);
      UiManager.EndParts(UiManager.RIGHT_DOWN_PARTS);
      UiManager.EndParts(UiManager.EDIT_RIGHT_PARTS);
      UiManager.EndParts(UiManager.EDIT_LEFT_PARTS);
      UiManager.EndParts(UiManager.EDIT_RECT_CURSOR_CENTER);
      UiManager.EndParts(UiManager.EDIT_OP_PARTS);
      UiManager.EndParts(UiManager.RECT_CURSOR_CENTER);
      CharacterManager.Stop();
      StaffManager.StartParts();
      staffListBlockPlate.SetActive(true);
    }

    public void EndStaffMode() {
      StaffManager.EndParts();
      staffListBlockPlate.SetActive(false);
    }

    /// <summary>
    /// SELECT_MAP_MODEを開始する
    /// </summary>
    public void StartSelectMapMode(GameObject mapSelector) {
      // Shows the picker, closes the object panel so its buttons do not sit on top of it, stops
      // the characters and highlights the current map's label in orange. It requires
      // InitMapSelector to have created the labels, because GameObject.Find returns the label by
      // name.
      mapSelector.SetActive(true);
      UiManager.EndParts(UiManager.RECT_CURSOR_CENTER); // 操作ボタンを地域選択の上に残さない
      currentMode = SELECT_MAP_MODE;
      CharacterManager.Stop();
      GameObject go = GameObject.Find("map_number_" + BaseInfoManager.mapNumber);
      Text text = go.GetComponent<Text>();
      text.color = new Color(255 / 255f, 129 / 255f, 0 / 255f);
    }

    /// <summary>
    /// SELECT_MAP_MODEを終了する
    /// </summary>
    void EndSelectMapMode(GameObject mapSelector) {
      // Hides the picker and goes back to normal mode on the same map.
      mapSelector.SetActive(false);
      StartNormalMode();
    }
    /// <summary>
    /// Switches to the map with the given number. When called from the picker, it restores the old
    /// label's colour and hides the picker. It clears characters, animations and water, saves the
    /// new map number, loads that map into mapChips and restarts normal mode, which recomputes
    /// routes.
    /// </summary>
    public async UniTask OnClickMapNumber(int number) {
      if (currentMode == SELECT_MAP_MODE) {
        GameObject go = GameObject.Find("map_number_" + BaseInfoManager.mapNumber);
        Text text = go.GetComponent<Text>();
        text.color = new Color(50 / 255f, 50 / 255f, 50 / 255f);
        mapSelector.SetActive(false);
      }

      // Everything tied to the old map is cleared before the new layout is read in.
      CharacterManager.DeleteAll();
      AnimationManager.ClearAnimationTargets();
      WaterManager.Clear(this);
      WaterManager.ClearWaterSrc();
      // The number is saved at once, before loading, so a restart opens the same map.
      BaseInfoManager.mapNumber = (short)number;
      BaseInfoManager.CheckAndSaveSync();
      Debug.Log("BaseInfoManager.mapNumber = " + BaseInfoManager.mapNumber);
      await MapManager.LoadMapFromLocal(mapChips, BaseInfoManager.mapNumber);

      StartNormalMode();
    }

    /// <summary>
    /// Called from Update every SAVE_TIME seconds; it is the new base for the next absence check.
    /// </summary>
    void SaveTime(DateTime t) {
      BaseInfoManager.SetLastTime(t);
    }

    /// <summary>
    /// Reads a DateTime stored in PlayerPrefs under "Time" as a binary long. The default "-1" means
    /// no value was saved and gives DateTime.MinValue.
    /// </summary>
    DateTime LoadTime() {
      string str = PlayerPrefs.GetString("Time", "-1");
      if (str == "-1") {
        return DateTime.MinValue.ToUniversalTime();
      } else {
        return DateTime.FromBinary(System.Convert.ToInt64(str));
      }
    }

    /// <summary>
    /// Asks an NTP server over UDP for the current UTC time, using local port 23047 and 5 s send
    /// and receive timeouts. Any failure closes the socket and returns DateTime.MinValue.
    /// </summary>
    DateTime GetNtpTime() {
      UdpClient udpClient = null;
      try {
        IPEndPoint localEP = new IPEndPoint(IPAddress.Any, NTP_LOCAL_PORT);
        udpClient = new UdpClient(localEP);
        udpClient.Client.SendTimeout = NTP_TIMEOUT;
        udpClient.Client.ReceiveTimeout = NTP_TIMEOUT;

        // An NTP request is 48 bytes; here only the first header byte is set and the rest stay 0.
        Byte[] sendData = new Byte[48];
        sendData[0] = 0xB;
        udpClient.Send(sendData, sendData.Length, "time.google.com", 123);

        // Receive blocks until a reply arrives or the receive timeout throws.
        Byte[] recvData = udpClient.Receive(ref localEP);

        udpClient.Close();
        udpClient = null;
        DateTime dt = new DateTime(1900, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        // Bytes 40–47 of the reply hold the transmit timestamp: whole seconds since 1900, then the
        // binary fraction, both big-endian. The bytes are reversed for BitConverter on a
        // little-endian machine, and the fraction is divided by uint.MaxValue.
        uint intPart = BitConverter.ToUInt32(new Byte[] { recvData[43], recvData[42], recvData[41], recvData[40] }, 0);
        uint fractPart = BitConverter.ToUInt32(new Byte[] { recvData[47], recvData[46], recvData[45], recvData[44] }, 0);
        return dt.AddSeconds(intPart + (fractPart * 1.0 / uint.MaxValue));
      } catch (Exception e) {
        UnityEngine.Debug.Log(e);
        try {
          if (udpClient != null) {
            udpClient.Close();
          }
        } catch {
        }
        // MinValue signals failure to the caller.
        return DateTime.MinValue.ToUniversalTime();
      }
    }

    /// <summary>
    /// PHPプログラムで取得した時刻（協定時刻）を取得する
    /// </summary>
    /// <param name="url"></param>
    /// <returns>協定時刻、もしくは、UtcNow</returns>
    public static async UniTask<DateTime> GetCnTime(string url) {
      // Expects the body "year,month,day,hour,minute,second" in UTC. An HTTP or network error, or
      // any parse error such as a missing field, returns DateTime.UtcNow, which makes the caller's
      // difference close to 0.
      using (UnityWebRequest www = UnityWebRequest.Get(url)) {
        try {
          await www.SendWebRequest();
          if (www.isHttpError || www.isNetworkError) {
            Debug.Log(www.error);
            return DateTime.UtcNow;
          } else {
            String timeStr = www.downloadHandler.text;
            Debug.Log("timeStr = " + timeStr);
            String[] times = timeStr.Split(',');
            int year = Int32.Parse(times[0]);
            int mon = Int32.Parse(times[1]);
            int day = Int32.Parse(times[2]);
            int hour = Int32.Parse(times[3]);
            int min = Int32.Parse(times[4]);
            int sec = Int32.Parse(times[5]);
            // Any value out of range for a date, such as month 13, throws and falls through to the
            // catch.
            return new DateTime(year, mon, day, hour, min, sec, DateTimeKind.Utc);
          }
        } catch (Exception e) {
          Debug.Log(e);
          return DateTime.UtcNow;
        }
      }
    }

    /// <summary>
    /// 編集モードに変える
    /// </summary>
    public void StartEditMode() {
      // Swaps the normal panels for the edit panels. It stops characters and water, shows the
      // rects at the current height and starts in write mode with the cursor tint and delete
      // button to match.
      currentMode = EDIT_MODE;
      UiManager.EndParts(UiManager.RIGHT_UP_PARTS);
      UiManager.EndParts(UiManager.LEFT_UP_DOWN_PARTS);
      UiManager.EndParts(UiManager.RIGHT_DOWN_PARTS);
      UiManager.EndParts(UiManager.RECT_CURSOR_CENTER);
      UiManager.StartParts(UiManager.EDIT_RIGHT_PARTS);
      UiManager.StartParts(UiManager.EDIT_LEFT_PARTS);
      UiManager.StartParts(UiManager.EDIT_RECT_CURSOR_CENTER);
      UiManager.StartParts(UiManager.EDIT_OP_PARTS);
      // Overlap characters are deleted, and the other characters only stop.
      OverlapCharacterManager.DeleteAll();
      CharacterManager.Stop();
      isCharaStop = true;
      WaterManager.Stop(this);
      MapRect.SetRectsZ(baseZ);
      MapRect.ChangeRectDisp(true);
      MapRect.ClearRedRect();
      WorkerManager.ClearTimePlate();
      currentDrawMode = DRAW_MODE_WRITE;
      ChangeRectCursorColor(rectc, currentDrawMode);
      UiManager.ChangeEditDeleteBtnImage(currentDrawMode);
      // 先にInputを停止する
      InputManager.ClearInputs();
      // Inputs are cleared and paused for 0.1 s, so the tap that opened edit mode does not also
      // place an object.
      InputManager.WaitInputs(0.1f);
    }

    /// <summary>
    /// Sets the starting level for a building placed from storage. An entry with stackIndex above 0
    /// peeks at the top of its storage stack and uses that level. No entry, a missing stack item or
    /// a stored level of 0 gives level 1 with maximum 15.
    /// </summary>
    public async UniTask InitPutLevel() {
      StorageInfo info = selectedStorageInfo;
      // 初期レベルを倉庫のStackから取得する
      if (info != null && info.stackIndex > 0) {
        StorageStackInfo sinfo = await StorageStackManager.Peek(info.type, info.number);
        // A level of 0 comes from older saved data.
        if (sinfo == null || sinfo.level == 0) { // 0：旧データ 初期レベル
          putLevel = 1;
          putMaxLevel = 15;
        } else {
          putLevel = sinfo.level;
          putMaxLevel = sinfo.maxLevel;
        }
      } else {
        putLevel = 1;
        putMaxLevel = 15;
      }
    }

    /// <summary>
    /// Restores the normal panels, restarts characters and water and places the staff again. It
    /// then recomputes each route whose slot in MapManager.objTypes (9, 0 or 10) is nonzero and
    /// clears it otherwise.
    /// </summary>
    public void StartNormalMode() {
      currentMode = NORMAL_MODE;
      UiManager.StartParts(UiManager.RIGHT_UP_PARTS);
      UiManager.StartParts(UiManager.LEFT_UP_DOWN_PARTS);
      UiManager.StartParts(UiManager.RIGHT_DOWN_PARTS);
      UiManager.EndParts(UiManager.RECT_CURSOR_CENTER);
      UiManager.EndParts(UiManager.EDIT_RIGHT_PARTS);
      UiManager.EndParts(UiManager.EDIT_LEFT_PARTS);
      UiManager.EndParts(UiManager.EDIT_RECT_CURSOR_CENTER);
      UiManager.EndParts(UiManager.EDIT_OP_PARTS);
      UiManager.EndParts(UiManager.BATTLE_RIGHT_UP_PARTS);
      UiManager.EndParts(UiManager.BATTLE_RIGHT_DOWN_PARTS);
      CharacterManager.Start();
      isCharaStop = false;
      UiManager.ChangeWaterBtnImage(true);
      WaterManager.Start(this);
      StaffManager.PlaceStaffs(); // 編集で消した職員、歩ける所が無かった職員を置き直す
      MapRect.ChangeRectDisp(false);
      WorkerManager.ClearTimePlate();
      // With slot 9 set, the shrine provides the goal before the route is computed.
      if (MapManager.objTypes[9] != 0) {
        ShrineManager.SetRouteGoal(this);
        RouteManager.SetRoute(RouteManager.TYPE_MAIN_TO_SHRINE, -1, -1, -1, 0);
      } else {
        RouteManager.ClearRoute(RouteManager.TYPE_MAIN_TO_SHRINE);
      }
      if (MapManager.objTypes[0] != 0) {
        // The goal direction is the opposite of the facing, since (d + 2) % 4 turns 0 into 2 and 1
        // into 3.
        RouteManager.SetGoal(RouteManager.TYPE_MAIN_GROUND, (int)EnterManager.mapPos.x, (int)EnterManager.mapPos.y, (int)EnterManager.mapPos.z, (EnterManager.direction + 2) % 4);
        RouteManager.SetRoute(RouteManager.TYPE_MAIN_GROUND, -1, -1, -1, 0);
      } else {
        RouteManager.ClearRoute(RouteManager.TYPE_MAIN_GROUND);
      }
      if (MapManager.objTypes[10] != 0) {
        RouteManager.SetGoal(RouteManager.TYPE_ENTER_TO_MAIN, (int)SanpoManager.mapPos.x, (int)SanpoManager.mapPos.y, (int)SanpoManager.mapPos.z, (SanpoManager.direction + 2) % 4);
        RouteManager.SetRoute(RouteManager.TYPE_ENTER_TO_MAIN, -1, -1, -1, 0);
      } else {
        RouteManager.ClearRoute(RouteManager.TYPE_ENTER_TO_MAIN);
      }
      // 先にInputを停止する
      InputManager.ClearInputs();
      // As in StartEditMode, the button tap that returned here is not handled again.
      InputManager.WaitInputs(0.1f);
    }

    /// <summary>
    /// 倉庫の一覧にあるものを1つずつ追加する（サンプルデータ作成用）
    /// </summary>
    public async UniTask MakeStorageInfoSample() {
      // Adds one of each item shown on storage lists 2 and 3, raising both its count and its
      // total. Each list is saved under the type of its first entry, so each list must be
      // non-empty and hold a single type.
      for (int listIndex = 2; listIndex <= 3; listIndex++) {
        StorageDisp[] disps = StorageManager.storageDispsList[listIndex];
        for (int i = 0; i < disps.Length; i++) {
          StorageDisp disp = disps[i];
          StorageInfo info = StorageInfoManager.storageInfosList[disp.type][disp.number];
          info.count = info.count + 1;
          info.total = info.total + 1;
        }
        await StorageInfoManager.SaveToLocal(disps[0].type);
      }
    }

    /// <summary>
    /// 初期のマップ・配置建物・倉庫のデータをローカルに書き出す
    /// </summary>
    public async UniTask MakeFirstMapAndStorage() {
      // Copies the four starting data assets into persistentDataPath under the file names
      // MapManager and the storage managers read: map 1, its building list and storage lists 3 and
      // 4. FileMode.Create overwrites any existing file.
      string[] keys = { "mi_1", "pb_1", "stg_3", "stg_4" };
      string[] fileNames = { "1.jm", "pb_1.bytes", "stg_3.bytes", "stg_4.bytes" };
      for (int i = 0; i < keys.Length; i++) {
        TextAsset asset = await Addressables.LoadAssetAsync<TextAsset>(keys[i]).Task;
        string path = System.IO.Path.Combine(Application.persistentDataPath, fileNames[i]);
        using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) {
          await fs.WriteAsync(asset.bytes, 0, asset.bytes.Length);
        }
      }
    }

    /// <summary>
    /// Each time the app regains focus, the device's UTC clock is compared with the server time. A
    /// difference of more than ALLOW_SEC seconds either way throws an exception with text 289. For
    /// example, a device 700 s ahead throws, while 300 s only logs. A failed request returns the
    /// device's own time and passes.
    /// </summary>
    async void OnApplicationFocus(bool hasFocus) {
      if (hasFocus) {
        // 不正チェック
        Debug.Log("LOCATION_CN!! Check Server Time >>>>>>>>>>>>>>>>>>>>>>>>>>>>");
        DateTime cn = DateTime.UtcNow;
        DateTime sv = await GetCnTime(CN_TIME_URL);
        TimeSpan diff = cn.Subtract(sv);
        double sec = diff.TotalSeconds;
        if (sec < -ALLOW_SEC || ALLOW_SEC < sec) {
          // ERROR発生!アプリ終了
          Debug.Log("許容秒数を超えています。" + sec);
          // The exception is thrown out of this handler to end play, and nothing here catches it.
          throw new Exception(TextManager.Get(289));
        }
        Debug.Log("許容秒数以内です。" + sec);
      }
    }

    /// <summary>
    /// マップファイルから配置済みの建物・木を数え、倉庫の所持数と配置数の合計が総数と合わない場合に倉庫の数を補正する
    /// </summary>
    public static void FixStorage() {
      // Rebuilds storage counts from the saved map files. It decodes the 20 map files, counts each
      // building and tree once at its origin chip, and adds whatever makes count plus placed equal
      // total for each storage entry.
      int[] buildingCounts = new int[46];
      for (int i = 0; i < buildingCounts.Length; i++) {
        buildingCounts[i] = 0;
      }
      int[] treeCounts = new int[35];
      for (int i = 0; i < treeCounts.Length; i++) {
        treeCounts[i] = 0;
      }
      // One byte per map cell for each decoded section; slots 2, 6 and 7 of arrs are null, so
      // those sections are read but discarded.
      byte[] typeArr = new byte[MAP_SIZE_3];
      byte[] numberArr = new byte[MAP_SIZE_3];
      byte[] objTypeArr = new byte[MAP_SIZE_3];
      byte[] objNumberArr = new byte[MAP_SIZE_3];
      byte[] directionArr = new byte[MAP_SIZE_3];
      byte[][] arrs = { typeArr, numberArr, null, objTypeArr, objNumberArr, directionArr, null, null };

      // Map files 1 to 20 are read in turn; a missing or unreadable file is logged and skipped,
      // and an empty one is skipped.
      for (int mapNumber = 1; mapNumber <= 20; mapNumber++) {
        string path = System.IO.Path.Combine(Application.persistentDataPath, "" + mapNumber) + ".jm";
        try {
          using (System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite)) {
            // The whole file is read into the shared MapManager.tmpData buffer.
            if (fs.Length != 0) {
              fs.Read(MapManager.tmpData, 0, (int)fs.Length);
            } else {
              continue;
            }
          }
        } catch (Exception e) {
          UnityEngine.Debug.Log(e);
          continue;
        }
        byte[] data = MapManager.tmpData;

        // Byte 2 holds the format version. Version 4 and up use 4-byte header fields and earlier
        // versions 2-byte ones.
        byte version = data[2];
        int h = version >= 4 ? 4 : 2;
        byte[] hex4Bytes = new byte[4];
        int[] cell = new int[arrs.Length];
        // Versions 1 and 2 store 6 and 7 sections, and later versions store 8.
        int rc = arrs.Length;
        if (version == 1) { // ver1
          rc = arrs.Length - 2; //mojiObjに対応する6,7はnullだから。
        } else if (version == 2) { // ver2
          rc = arrs.Length - 1; //objが８種に対応する7はnullだから。
        }
        for (int i = 0; i < rc; i++) {
          // Section lengths are 4-byte little-endian ints starting after the version header, at 4
          // + h + h. Reversing on a big-endian machine keeps the reading little-endian.
          Buffer.BlockCopy(data, 4 + h + h + 4 * i, hex4Bytes, 0, 4);
          if (!BitConverter.IsLittleEndian) {
            Array.Reverse(hex4Bytes);
          }
          cell[i] = BitConverter.ToInt32(hex4Bytes, 0);
        }
        // Section data starts right after the length table: 4 + 2h + 4 × rc gives 32, 36, 40 and
        // 44 for versions 1 to 4.
        int fileOffset = version == 3 ? 40 : (version == 2 ? 36 : (version == 1 ? 32 : 44));
        hex4Bytes = new byte[2];
        // Each section is run-length coded. A byte other than 255 is a single cell value. A 255
        // repeats the byte before it, and the next two little-endian bytes give the total run
        // length including that earlier byte.
        for (int i = 0; i < rc; i++) {
          int up = fileOffset + cell[i];
          int j = 0;
          while (fileOffset < up) {
            byte c = data[fileOffset];
            // Trace: bytes 7, 255, 4, 0 write 7 once, then three more times for j = 1 to 3, so
            // four cells hold 7.
            if (c == 255) {
              c = data[fileOffset - 1];
              fileOffset++;
              Buffer.BlockCopy(data, fileOffset, hex4Bytes, 0, 2);
              if (!BitConverter.IsLittleEndian) {
                Array.Reverse(hex4Bytes);
              }
              UInt16 num = BitConverter.ToUInt16(hex4Bytes, 0);
              fileOffset = fileOffset + 2;
              for (int pos = j + (num - 1); j < pos; j++) {
                if (arrs[i] != null) {
                  arrs[i][j] = c;
                }
              }
              // Steps back one so the shared increments at the bottom of the loop land on the byte
              // after the count and on the next free cell.
              j--;
              fileOffset--;
            } else {
              if (arrs[i] != null) {
                arrs[i][j] = c;
              }
            }
            fileOffset++;
            j++;
          }
        }
        // A cell counts when its number section is nonzero and sections 3 to 5 are all 0, the
        // marks of an object's origin chip.
        for (int i = 0; i < typeArr.Length; i++) {
          if (numberArr[i] != 0 && objTypeArr[i] == 0 && objNumberArr[i] == 0 && directionArr[i] == 0) { // オブジェクトの起点のチップだけ数える
            if (typeArr[i] == StorageInfoManager.TYPE_BUILDING) {
              buildingCounts[numberArr[i]]++;
            } else if (typeArr[i] == StorageInfoManager.TYPE_TREE) {
              treeCounts[numberArr[i]]++;
            }
          }
        }
      }

      // Index 0 is skipped. For each entry, add = total − (count + placed), which may be negative.
      // For example, total 5, count 2 and placed 2 gives add = 1.
      for (int i = 1; i < StorageInfoManager.buildingStorageInfos.Length; i++) {
        StorageInfo si = StorageInfoManager.buildingStorageInfos[i];
        UnityEngine.Debug.Log(i + " si.total:" + si.total + " si.count:" + si.count + " buildingCounts[i]:" + buildingCounts[i]);
        if (si.total != si.count + buildingCounts[i]) {
          int add = si.total - (si.count + buildingCounts[i]);
          StorageManager.AddObject(StorageInfoManager.TYPE_BUILDING, i, add);
        }
      }
      // Building storage is saved synchronously before trees are corrected.
      StorageInfoManager.SaveToLocalSync(StorageInfoManager.TYPE_BUILDING);
      for (int i = 1; i < StorageInfoManager.treeStorageInfos.Length; i++) {
        StorageInfo si = StorageInfoManager.treeStorageInfos[i];
        UnityEngine.Debug.Log(i + " si.total:" + si.total + " si.count:" + si.count + " treeCounts[i]:" + treeCounts[i]);
        if (si.total != si.count + treeCounts[i]) {
          int add = si.total - (si.count + treeCounts[i]);
          StorageManager.AddObject(StorageInfoManager.TYPE_TREE, i, add);
        }
      }
      StorageInfoManager.SaveToLocalSync(StorageInfoManager.TYPE_TREE);
    }

    public void HandleRewardedAdLoaded(object sender, EventArgs args) {
      UnityEngine.Debug.Log("HandleRewardedAdLoaded event received");
    }

    /// <summary>
    /// While an ad plays, the state is MOVIE_PLAY and both audio managers are paused.
    /// </summary>
    public void HandleRewardedAdOpening(object sender, EventArgs args) {
      UnityEngine.Debug.Log("HandleRewardedAdOpening event received");
      Main.adMovieState = Main.MOVIE_PLAY;
      BGMManager.Instance.Pause();
      SEManager.Instance.Pause();
    }

    public void HandleRewardedAdClosed(object sender, EventArgs args) {
      UnityEngine.Debug.Log("HandleRewardedAdClosed event received");
      // A close before completion counts as cancelled; a MOVIE_COMPLETED state is kept.
      if (Main.adMovieState != Main.MOVIE_COMPLETED) {
        Main.adMovieState = Main.MOVIE_CANCEL;
      }
      // The next ad is requested with the standard unit, and audio resumes.
      CreateAndLoadRewardedAd(Main.AD_UNIT_RETURN);
      BGMManager.Instance.UnPause();
      SEManager.Instance.UnPause();
    }

    /// <summary>
    /// 動画が使える場合
    /// </summary>
    public void CreateAndLoadRewardedAd(int adUnitType = Main.AD_UNIT_RETURN) {
    }

    /// <summary>
    /// 動画リワードチェック処理
    /// </summary>
    public void UserChoseToWatchAd() {
    }
  }
}
