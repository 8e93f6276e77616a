/*
 * Runs a branching dialogue read from a CSV TextAsset and filtered by the player's mask. A start
 * call parses the rows, indexes each row whose NextDialogId starts with "bb" with the option rows
 * that name it, and shows the first row. The main button follows NextDialogId. Choices add Love
 * and Doubt to TrustValue and DoubtValue, may unlock Locked.csv entries, and jump by
 * AfterChoiceId. Update runs a ten-second choice countdown and ends the dialogue once DoubtValue
 * reaches the current row's DoubtEnd. Reaching "end" appends totals to a temp archive, which the
 * save panel merges into Archive.csv.
 */
using System.Text;
using UnityEngine.Networking;
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Awake and the UI helpers use every Inspector reference below directly, so an unassigned one
/// throws a NullReferenceException; only DialoguePanel in EndDialogue and TargetImage in the sprite
/// swap are null-checked.
/// </summary>
public class DialogueSystem : MonoBehaviour
{
    [Header("核心UI组件")]
    public Image TargetImage; // 可视化绑定的Image控件（拖拽赋值）
	/// <summary>
	/// Hidden in Awake and by EndDialogue; shown again by OnClickObjectA, StartDialogueManually and
	/// SetPlayerMaskId.
	/// </summary>
	public GameObject DialoguePanel;

    [Header("对话面板内的5个TextMeshProUGUI")]
    public TextMeshProUGUI TMP_Name;    // 组件1：显示角色名称（Name）
    public TextMeshProUGUI TMP_Title;   // 组件2：显示角色称谓（Pos）
    public TextMeshProUGUI TMP_Content; // 组件3：显示对话内容（Dialog）
    /// <summary>
    /// UpdateDoubtAndTrustText writes only DoubtValue here; this class does not display TrustValue.
    /// </summary>
    public TextMeshProUGUI TMP_Doubt;    // 组件4：怀疑值（独立）
	/// <summary>
	/// Update writes it every frame while the countdown runs, showing seconds left with
	/// floatShowDigit decimals.
	/// </summary>
	public TextMeshProUGUI TMP_Timer;

    [Header("交互按钮")]
    public Button MainButton;           // 主按钮（下一句文本）
    /// <summary>
    /// Added to choiceButtons in this order in Awake, so button i shows option i of the drawn
    /// batch, and OnSelectButtonClick(1..3) maps to OptionList[0..2].
    /// </summary>
    public Button SelectBtn1;           // 选择1按钮
    public Button SelectBtn2;           // 选择2按钮
    public Button SelectBtn3;           // 选择3按钮

    [Header("选择按钮的文案TMP（按钮子组件）")]
    public TextMeshProUGUI Select1_Text; // 选择1按钮的文案组件（Choice）
    public TextMeshProUGUI Select2_Text; // 选择2按钮的文案组件
    public TextMeshProUGUI Select3_Text; // 选择3按钮的文案组件

    [Header("游戏核心数值（初始值可在Inspector调整）")]
    public float DoubtValue = 0f;     // 怀疑值（Doubt）
    /// <summary>
    /// Raised by each chosen option's Love; stored with DoubtValue in the temp and long-term
    /// archives and restored by OnClickMyIdButton.
    /// </summary>
    public float TrustValue = 0f;      // 信任值（Love）

    [Header("配表读取设置")]
    public TextAsset dialogueCsvText; // 你的数据配表CSV文件（Dialogue.csv）

    // 数值显示的小数位数（默认1位，可在Inspector调整）
    [Tooltip("数值显示保留的小数位数")]
    public int floatShowDigit = 1;
    // 自动防负数开关（勾选后，Trust/Doubt最小为0）
    [Tooltip("数值是否防负（建议开启）")]
    public bool isValueMin0 = true;

    // 对话系统核心数据与状态
    [Header("玩家面具设置")]
    public string playerCurrentMaskId = "a00"; // 玩家当前面具
    /// <summary>
    /// Rows in file order. Every lookup uses List.Find, so when two rows share a DialogId and
    /// MaskId, the earlier row is used.
    /// </summary>
    private List<DialogueData> allDialogueData = new List<DialogueData>(); // 存储配表所有对话数据
    /// <summary>
    /// Keyed by the DialogId of a row whose NextDialogId starts with "bb". Only rows of the current
    /// mask are included, and it is rebuilt on every parse.
    /// </summary>
    private Dictionary<string, DialogueGroup> dialogueGroupDict = new Dictionary<string, DialogueGroup>(); // 选项组字典
    /// <summary>
    /// Cursor into allDialogueData, always paired with playerCurrentMaskId in lookups; empty means
    /// no row is current yet.
    /// </summary>
    private string currentDialogId = "";  // 当前对话ID
    // 选项批次配置（每3个一组）
    private int batchSize = 3; // 每批选项的数量
    // 层级：核心对话 → 批次键（bb0/bb1...） → 批次下的选项列表
    private Dictionary<string, Dictionary<string, List<DialogueData>>> dialogueBbBatches = new Dictionary<string, Dictionary<string, List<DialogueData>>>();


    // 选择按钮与文案的映射（绑定按钮和对应的文案组件）
    private List<Button> choiceButtons = new List<Button>();
    /// <summary>
    /// Index-aligned with choiceButtons; ShowSelectButtonsByGroup writes option text into
    /// choiceTexts[i] for button i.
    /// </summary>
    private List<TextMeshProUGUI> choiceTexts = new List<TextMeshProUGUI>();

    /// <summary>
    /// While true, the button handlers, LoadNextDialogue and the threshold test in Update do
    /// nothing. EndDialogue and CheckDoubtThreshold set it; the start methods clear it.
    /// </summary>
    private bool isDialogEnd = false; // 对话结束标记
	/// <summary>
	/// Seconds elapsed since StartTimer; Update adds Time.deltaTime only while _isTimerRunning is
	/// true.
	/// </summary>
	private float _timer = 0f;          // 计时器数值（秒）
    private bool _isTimerRunning = false; // 计时器是否正在运行

	/// <summary>
	/// Batch key used by the last ShowSelectButtonsByGroup call, reused when an unlock redraws the
	/// buttons.
	/// </summary>
	private string targetBatchKey = "bb0"; // 目标批次



	// 存储当前Locked.csv的解析数据（key=lock编号，value=锁状态实体）
    private List<LockedOptionData> lockedOptionList = new List<LockedOptionData>(); // 所有锁数据
    /// <summary>
    /// Holds the first row for each lock key, while lockedOptionList keeps every row. Both are
    /// updated together, as UpdateLockedStatus and OnChoiceClick do.
    /// </summary>
    private Dictionary<string, LockedOptionData> lockedOptionDict = new Dictionary<string, LockedOptionData>(); // 快速查询字典



	/// <summary>
	/// Awake hides the panel and OnRightClickSaveSlot opens it. Awake also wires saveButton to
	/// OnSaveConfirm and cancelButton to OnSaveCancel.
	/// </summary>
	[Header("存档系统")]
    public GameObject saveOptionPanel; // 存档选项面板
public Button saveButton; // 选项一：存档并返回
public Button cancelButton; // 选项二：取消存档
// 记录当前操作的存档槽位（避免重新计算）
    private int currentSaveSlot = -1;
    
    // 存档核心数据结构
    private Dictionary<string, (float love, float doubt)> nameIdMaskIdTotal = new Dictionary<string, (float love, float doubt)>(); // 角色_面具累计数值
    /// <summary>
    /// Relative name, joined with Application.persistentDataPath in Awake. The file is deleted at
    /// startup and on quit, so its lines only cover the current session.
    /// </summary>
    private string tempArchiveFileName = "TempArchive.csv"; // 临时存档文件名
    /// <summary>
    /// Copied once from StreamingAssets into persistent data; its rows are
    /// NameId,MyId,MaskId,Love,Doubt,SaveSlot under a header line.
    /// </summary>
    private string archiveFileName = "Archive.csv"; // 长久存档文件名
    private string tempArchivePath; // 临时存档路径
    private string archivePath; // 长久存档路径



	// 计时器常量
    private const float TIMEOUT_DURATION = 10f; // 超时时长（10秒）
    /// <summary>
    /// Limits the timeout penalty to one per countdown: set when ten seconds pass, and cleared by
    /// StartTimer, StopTimer and OnChoiceClick.
    /// </summary>
    private bool _isTimeoutTriggered = false; // 超时后的10秒是否已触发扣分（防止重复触发）

    // 对话文字打印效果配置
    public float typeSpeed = 0.05f; // 打印速度：每个文字间隔0.05秒
    /// <summary>
    /// Non-null while text is still being typed; OnMainButtonClick uses this to finish the line
    /// instead of advancing.
    /// </summary>
    private Coroutine typewriterCoroutine; // 打印协程引用（用于终止协程）
    /// <summary>
    /// Full text of the line being typed, shown at once when the main button interrupts the typing.
    /// </summary>
    private string currentFullText; // 当前完整对话文本（用于跳过效果时显示）

    // 音频组件（挂载到Canvas上，方便绑定先前创建的音频文件）
    public AudioSource AudioSource;  // 音频播放器
    /// <summary>
    /// Played with PlayOneShot on every step of TypewriterEffect.
    /// </summary>
    public AudioClip audioClip;      // 打字音效
	
	
	// ========== Sprite组件绑定（Inspector赋值） ==========
    [Header("Sprite更换配置")]
    [Tooltip("按索引顺序赋值的Sprite列表（索引对应SpriteId）")]
    public List<Sprite> SpriteList; // 你的Sprite列表

    private Dictionary<string, int> _comboKeyToSpriteIdMap = new Dictionary<string, int>();
	
	
    // 初始化配表文件（Awake阶段执行）
	private void Awake()
	{	
		
		// 复制Locked.csv到可写路径（首次启动执行）
        InitLockedCsvFile();
        // Locked.csv must already be in persistent data when this reload runs, so the copy goes
        // first. When the file is missing, the reload logs an error and leaves both lock tables
        // empty.
        ReloadLockedCsvData();
		// Overrides any Inspector value, so every session starts with mask a00.
		playerCurrentMaskId = "a00"; // 默认当前面具
		
		// 初始化路径（可写路径，支持后续写入）
    string persistentDataPath = Application.persistentDataPath;
    // 长久存档从StreamingAssets复制到可写路径（只执行一次）
    string archiveSourcePath = Path.Combine(Application.streamingAssetsPath, archiveFileName); // 源路径（StreamingAssets）
    archivePath = Path.Combine(persistentDataPath, archiveFileName);
    // The copy is skipped when a persistent file exists, so saved slots survive restarts. If the
    // StreamingAssets file is also missing, OnSaveConfirm creates Archive.csv on the first save.
    if (!File.Exists(archivePath) && File.Exists(archiveSourcePath))
    {
        File.Copy(archiveSourcePath, archivePath); // 复制文件
    }
     // 初始化临时存档文件
    tempArchivePath = Path.Combine(Application.persistentDataPath, tempArchiveFileName);
    // Removes the previous session's temp archive so GetLastMyIdByNameIdMaskId only sees lines
    // appended in this session.
    if (File.Exists(tempArchivePath))
    {
        File.Delete(tempArchivePath);
    }
	
	// 初始化隐藏的存档选项面板
    saveOptionPanel.SetActive(false);
    // 绑定存档选项按钮事件
    saveButton.onClick.AddListener(OnSaveConfirm);
    cancelButton.onClick.AddListener(OnSaveCancel);
	
	// 初始化临时存档路径（放在Awake中即可）
    tempArchivePath = Path.Combine(Application.persistentDataPath, tempArchiveFileName);
    // 启动时删除已存在的临时存档（防止残留）
if (File.Exists(tempArchivePath))
{
    File.Delete(tempArchivePath);
    Debug.Log($"【存档系统】启动时删除残留临时存档：{tempArchivePath}");
}
	
		// InitUIState and BindButtonEvents run before the label refresh; all three need their TMP
		// and button fields assigned.
		InitUIState();
		BindButtonEvents();
		UpdateDoubtAndTrustText(); // 初始化数值显示

		// ========== 默认隐藏对话面板，仅等待主动开启 ==========
    DialoguePanel.SetActive(false);
    // Nothing is parsed here; dialogue rows load only when a start method calls InitDialogueData.
    isDialogEnd = false; // 重置对话状态

		// 绑定选择按钮与文案（确保按钮和文案一一对应）
		choiceButtons.Add(SelectBtn1);
        choiceButtons.Add(SelectBtn2);
        choiceButtons.Add(SelectBtn3);
        // choiceTexts is filled in the same order as choiceButtons, so index i in both lists
        // refers to one button.
        choiceTexts.Add(Select1_Text);
        choiceTexts.Add(Select2_Text);
        choiceTexts.Add(Select3_Text);
        
        // 初始隐藏选择按钮
        foreach (var btn in choiceButtons)
        {
            btn.gameObject.SetActive(false);
        }

	}

	/// <summary>
	/// Runs two independent checks each frame. The first is the choice countdown, which adds one to
	/// DoubtValue on the first frame elapsed time reaches TIMEOUT_DURATION. The second ends the
	/// dialogue once DoubtValue reaches DoubtEnd of the current row for the current mask.
	/// </summary>
	private void Update()
    {
        // 计时器超时检测（仅运行状态下生效）
        if (_isTimerRunning)
        {
            _timer += Time.deltaTime;
            // 刷新计时器显示（按floatShowDigit保留小数位）
            float remain = Mathf.Max(0, TIMEOUT_DURATION - _timer);
            // Remaining time is clamped at zero, so after a timeout the label stays at 0 while
            // _timer keeps growing.
            TMP_Timer.text = $"剩余时间：{remain.ToString($"F{floatShowDigit}")}s";
			// Example: at a steady deltaTime of 0.016, _timer passes 10 on about frame 625. The
			// flag then blocks later frames until StartTimer or StopTimer clears it.
			if (_timer >= TIMEOUT_DURATION && !_isTimeoutTriggered)
        {
            _isTimeoutTriggered = true; // 标记：10秒已满
            DoubtValue += 1; // 仅在此刻扣分
            
            // 防负数（如果开启）
            if (isValueMin0)
            {
                DoubtValue = Mathf.Max(0, DoubtValue);
            }
            
            UpdateDoubtAndTrustText(); // 刷新提示文案
            Debug.Log($"【计时器】超时10秒未选！DoubtValue+1 → 当前：{DoubtValue}");
        }
        }
		// ========== 主循环逻辑 ==========
        // 对话未结束 且 配表数据已加载
        if (!isDialogEnd && allDialogueData.Count > 0)
        {
            // ========== 场景1：核心对话触发阈值 ==========
            // 步骤1：获取当前选中的核心对话（MaskId=玩家面具 + DialogId=currentDialogId）
        var currentDataDoubt = allDialogueData.Find(d => 
            d.MaskId.Equals(playerCurrentMaskId, StringComparison.OrdinalIgnoreCase) && 
            d.DialogId.Equals(currentDialogId, StringComparison.OrdinalIgnoreCase));
        
        // 步骤2：二次确认：阈值大于0 + Doubt>=阈值
        if (currentDataDoubt != null && currentDataDoubt.DoubtEnd > 0 && DoubtValue >= currentDataDoubt.DoubtEnd)
        {
            // Repeats the test in CheckDoubtThreshold, so a timeout can end the dialogue without a
            // click; rows with DoubtEnd 0 or below never trigger it. Example: with DoubtEnd 3 and
            // DoubtValue 2, a timeout makes 3, and the next frame ends the dialogue.
            Debug.Log($"【对话系统】Update检测到怀疑值超标 → 当前DoubtValue：{DoubtValue} | 阈值DoubtEnd：{currentDataDoubt.DoubtEnd}");
            
            // 第一步：直接展示核心对话的DoubtDialog（兜底默认文案）
            string doubtEndDialog = string.IsNullOrEmpty(currentDataDoubt.DoubtDialog) ? "你的怀疑值过高，对话结束！" : currentDataDoubt.DoubtDialog;
            TMP_Content.text = doubtEndDialog;
            // 同步展示核心对话的角色/称谓
            TMP_Name.text = currentDataDoubt.Name;
            TMP_Title.text = currentDataDoubt.Pos;
            DialoguePanel.SetActive(false);
            StopTimer();
            // 第二步：调用Died()结束对话
            Died();
            // Died has zeroed DoubtValue and called EndDialogue, so the refreshed label shows
            // zero.
            UpdateDoubtAndTrustText();
            // 锁定对话
            isDialogEnd = true;
            
            Debug.Log($"【对话系统】已显示DoubtDialog：{doubtEndDialog}，调用Died()，DoubtValue清零，对话结束");
        }
        }
    }
		
	
	/// <summary>
    /// 初始化UI初始状态
    /// </summary>
    private void InitUIState()
    {
        // 隐藏选择按钮，仅显示主按钮
        MainButton.gameObject.SetActive(true);
        SelectBtn1.gameObject.SetActive(false);
        SelectBtn2.gameObject.SetActive(false);
        SelectBtn3.gameObject.SetActive(false);
		// StopTimer and ResetTimer write other label formats; this text only remains until the
		// first timer call.
		TMP_Timer.text = "计时：0.0s"; // 初始化计时器显示
    }
		
	/// <summary>
    /// 绑定按钮点击事件到Hierarchy中的对应按钮
    /// </summary>
    private void BindButtonEvents()
    {
        // RemoveAllListeners drops the listeners added from script, so calling BindButtonEvents
        // again does not stack handlers.
        MainButton.onClick.RemoveAllListeners();
        MainButton.onClick.AddListener(OnMainButtonClick);
    }

    /// <summary>
    /// 初始化配表数据（检查TextAsset拖拽状态）
    /// </summary>
    private void InitDialogueData()
    {
        // ========== 重置所有数据（避免残留导致的文段错乱） ==========
        allDialogueData.Clear(); // 清空对话数据
        dialogueGroupDict.Clear(); // 清空选项组字典
        // Callers set the cursor again after this parse, as FindAndShowStartDialog does; otherwise
        // LoadNextDialogue picks a fallback row.
        currentDialogId = ""; // 清空当前对话ID
        
        // 检查配表是否拖拽赋值
        if (dialogueCsvText == null)
        {
            Debug.LogError("【对话系统】请先将CSV配表文件拖拽到 dialogueCsvText 字段！");
            // A missing asset ends the dialogue with the lists left empty, so every later lookup
            // finds nothing.
            EndDialogue();
            return;
        }
        
        // 按行解析CSV
        string[] rows = dialogueCsvText.text.Split('\n');
        // Splitting on '\n' leaves '\r' on CRLF files, which the Trim below removes. A file of one
        // line or none holds at most the header, so nothing is loaded.
        if (rows.Length <= 1)
        {
            Debug.LogError("【对话系统】CSV配表无有效数据，请检查文件内容！");
            EndDialogue();
            return;
        }

        // 遍历行解析数据
        for (int i = 1; i < rows.Length; i++)
        {
            string row = rows[i].Trim();
            // Blank lines, including the one after a trailing newline, are skipped.
            if (string.IsNullOrEmpty(row)) continue;
            
            // 分割字段（适配20列结构）
            string[] fields = row.Split(',');
            // Indexes 3, 7 and 12 are never read, but the count check still needs all 20 columns
            // present.
            if (fields.Length < 20)
            {
                Debug.LogWarning($"【对话系统】CSV第{i+1}行列数不足（需20列），跳过：{row}");
                continue;
                }
			
            // 按CSV列顺序赋值对话数据
            DialogueData data = new DialogueData
            {
                MyId = fields[0].Trim(),          // 第1列：触发选项组的CSV列名
                NameId = fields[1].Trim(),        // 角色ID
                Name = fields[2].Trim(),          // 角色名（fields[3]是隐藏列，跳过）
                Pos = fields[4].Trim(),           // 角色称谓
                SpriteId = fields[5].Trim(),      // 立绘ID
                MaskId = fields[6].Trim(),        // 面具ID（fields[7]是SE列，不读）
                DialogId = fields[8].Trim(),      // 当前对话ID
                Dialog = fields[9].Trim(),        // 对话内容
                NextDialogId = fields[10].Trim(), // 下一句对话ID
                BeforeChoiceId = fields[11].Trim(),// 前置选项ID（fields[12]是SD列，不读）
                Choice = fields[13].Trim(),       // 选项文本
                AfterChoiceId = fields[14].Trim(),// 选项后ID
                // 数值列兜底解析（非数字则设为0）
                Love = float.TryParse(fields[15].Trim(), out float love) ? love : 0,
                Doubt = float.TryParse(fields[16].Trim(), out float doubt) ? doubt : 0,
                DoubtEnd = float.TryParse(fields[18].Trim(), out float doubtEnd) ? doubtEnd : 0,// 单独提取阈值
                DoubtDialog = fields[19].Trim(),  // 怀疑阈值时的对话
                Locked = fields[17].Trim(),       // 锁定状态（lock编号）
            };
            // The numeric columns 15, 16 and 18 fall back to 0 when not parsable, and a DoubtEnd
            // of 0 disables the threshold for that row. Locked comes from column 17 and
            // DoubtDialog from column 19.
            allDialogueData.Add(data);
        }

        // 构建选项组字典（核心逻辑）
        BuildDialogueGroup();
        Debug.Log($"【对话系统】配表解析完成！共读取{allDialogueData.Count}条数据，玩家当前面具：{playerCurrentMaskId}");
    }

    // 构建选项组（以NextDialogId是bb开头的对话为核心）
    private void BuildDialogueGroup()
    {
			dialogueGroupDict.Clear();
        dialogueBbBatches.Clear(); // 重置批次字典
        // 遍历所有 NextDialogId=bb 开头的核心对话
        List<DialogueData> bbDialogues = allDialogueData.FindAll(d => 
            d.NextDialogId.StartsWith("bb", StringComparison.OrdinalIgnoreCase) && 
              d.MaskId.Equals(playerCurrentMaskId, StringComparison.OrdinalIgnoreCase) // 只匹配当前面具
        );
        // Only rows of the current mask are indexed, so a mask change needs a fresh
        // InitDialogueData, as SetPlayerMaskId does.
        foreach (var bbDialogue in bbDialogues)
        {
       // ========== 形成 bb0、bb1... 的选项批次 ==========
            var batchDict = new Dictionary<string, List<DialogueData>>(); // 批次键→选项列表
            // This local hides the field of the same name; the field itself is not changed here.
            string currentDialogId = bbDialogue.DialogId; // 核心对话ID
            // Options are rows of the current mask whose BeforeChoiceId equals this core DialogId
            // and whose Choice is non-empty, kept in file order.
            var allValidOptions = allDialogueData.FindAll(d => 
                !string.IsNullOrEmpty(d.BeforeChoiceId) && 
                d.BeforeChoiceId.Equals(currentDialogId, StringComparison.OrdinalIgnoreCase) && // 匹配当前核心对话
                d.MaskId.Equals(playerCurrentMaskId, StringComparison.OrdinalIgnoreCase) && // 匹配当前面具
                !string.IsNullOrEmpty(d.Choice) // 确保有选项文本
            );
            // 分组：每3个选项生成一个批次（键=bb0/bb1...）
            int totalBatches = (int)Math.Ceiling((float)allValidOptions.Count / batchSize);
            // Example: 7 options with batchSize 3 give Ceiling(7/3) = 3 batches: bb0 with options
            // 0-2, bb1 with 3-5 and bb2 with option 6. Zero options give no batches.
            for (int batchIndex = 0; batchIndex < totalBatches; batchIndex++)
            {
                // 批次键：bb0、bb1...
                string batchKey = $"bb{batchIndex}";
                // 取当前批次的选项
                var batchOptions = allValidOptions.Skip(batchIndex * batchSize).Take(batchSize).ToList();
                batchDict.Add(batchKey, batchOptions);
                Debug.Log($"【对话系统】对话[{currentDialogId}] → {batchKey}批次 → 选项数：{batchOptions.Count}");
            }
            // Both dictionaries are keyed by the core DialogId, so a second core row of this mask
            // with the same DialogId makes Add throw an ArgumentException.
            dialogueBbBatches.Add(currentDialogId, batchDict);
            
            // ========== 选项组构建 ==========
            
    dialogueGroupDict.Add(bbDialogue.DialogId, new DialogueGroup
    {
            NormalDialog = bbDialogue,
            OptionList = allDialogueData.FindAll(d => 
                !string.IsNullOrEmpty(d.BeforeChoiceId) && // 选项ID非空
                d.BeforeChoiceId.Equals(currentDialogId, StringComparison.OrdinalIgnoreCase) && // 匹配当前核心对话
                d.MaskId.Equals(playerCurrentMaskId, StringComparison.OrdinalIgnoreCase) && // 匹配当前面具
                !string.IsNullOrEmpty(d.Choice)// 确保有选项文本
            )
        });
        }
    }
	
	/// <summary>
/// 核心：按MyId + 玩家面具精准查找对话
/// </summary>
/// <param name="targetMyId">目标MyId</param>
private void FindAndShowStartDialog(string targetMyId)
{
    // Matching is on MyId, not DialogId. On success the cursor moves to the found row's DialogId,
    // so later steps follow DialogId links.
    if (string.IsNullOrEmpty(targetMyId))
    {
        Debug.LogError("【对话系统】目标MyId为空，无法查找起始对话！");
        EndDialogue();
        return;
    }
    
    // ========== 核心：双重校验（MyId + 玩家面具） ==========
    DialogueData targetData = allDialogueData.Find(d => 
        d.MyId.Equals(targetMyId, StringComparison.OrdinalIgnoreCase) && // 忽略大小写精准匹配
        d.MaskId.Equals(playerCurrentMaskId, StringComparison.OrdinalIgnoreCase) // 匹配当前面具
    );
    
    if (targetData != null)
    {
        // 记录当前对话ID（首次设置+后续更新都能生效）
        currentDialogId = targetData.DialogId;
        
        // 【可视化绑定】显示对话（包含Sprite更换）
        ShowDialogueByData(targetData);
        Debug.Log($"【对话系统】成功找到 → MyId={targetMyId} + MaskId={playerCurrentMaskId} 的对话");
    }
    else
    {
        Debug.LogError($"【对话系统】未找到 → MyId={targetMyId} + MaskId={playerCurrentMaskId} 的对话，请检查配表！");
        EndDialogue();
    }
}

	


    /// <summary>
    /// 主按钮点击逻辑（下一句文本 + 阈值触发终止）
    /// </summary>
	public void OnMainButtonClick()
    {
        // The threshold test runs before the typing check, so a row already over its DoubtEnd ends
        // the dialogue even while its text is still typing.
        if (isDialogEnd) return;
        // StopTimer also clears _isTimeoutTriggered, so a running countdown cannot add Doubt after
        // this click.
        StopTimer(); // 停止计时器

        // ========== 核心：双重校验（DialogId + 玩家面具） ==========
        DialogueData currentData = null;
        if (!string.IsNullOrEmpty(currentDialogId))
        {
            currentData = allDialogueData.Find(d => 
                d.DialogId.Equals(currentDialogId, StringComparison.OrdinalIgnoreCase) && // 忽略大小写精准匹配
                d.MaskId.Equals(playerCurrentMaskId, StringComparison.OrdinalIgnoreCase) // 匹配当前面具
            );
        }

        // ========== 核心：阈值校验==========（拦截所有阈值状态，优先终止）
        if (currentData != null)
        {
            if (CheckDoubtThreshold(currentData))
            {
                // 若为阈值触发，直接返回
                return;
            }
        }
        else
        {
            Debug.LogWarning("【对话系统】未找到当前对话数据，跳过阈值校验");
        }

        // 若文字未打印完，终止协程，显示完整文本
        if (typewriterCoroutine != null)
        {
            // A click during typing only completes the text. The next click finds the reference
            // null and advances.
            StopCoroutine(typewriterCoroutine);
            TMP_Content.text = currentFullText; // 直接显示完整对话
            typewriterCoroutine = null; // 清空协程引用
            return; // 本次点击只补全当前句，再次点击才加载下一句
        }

		// OnMainButtonClick always requests batch bb0, so this path only ever offers the first
		// three options of a group.
		LoadNextDialogue("bb0");// 从第一批选项开始
    }


	// 处理 OnSelectButtonClick 事件，接收选项序号
    public void OnSelectButtonClick(int btnNum)
    {
		 // Expects 1 to 3 from the button wiring. The timer stops before the jump, and
		 // HideSelectButtons runs after it, showing the main button again.
		 if (isDialogEnd) return;
		// 【关键】校验按钮编号，支持传1-3，非法值直接返回（避免崩溃）
        if (btnNum < 1 || btnNum > 3)
        {
            Debug.LogError($"【对话系统】选择按钮编号错误，仅支持1-3，当前：{btnNum}");
            return;
        }
        // 停止计时器
        StopTimer();
        // 调用加载下一句逻辑（传入按钮编号，自动适配1-3）
        LoadNextDialogueAfterSelect(btnNum);
        // 隐藏所有选择按钮
        HideSelectButtons();
    }
	
	/// <summary>
/// 加载下一句对话（根据NextDialogId处理）
/// </summary>
public void LoadNextDialogue(string targetBatchKey = "bb0")
{
    // The parameter hides the field targetBatchKey; ShowSelectButtonsByGroup copies it into the
    // field.
    if (isDialogEnd) return; // 阈值触发时直接终止
    
    // ========== 安全校验：currentDialogId为空时回到初始状态 ==========
    if (string.IsNullOrEmpty(currentDialogId))
    {
        Debug.LogWarning("【对话系统】当前对话ID为空，使用默认初始对话ID");
        // This fallback compares MaskId case-sensitively, unlike the other lookups, and takes the
        // first row of the mask in file order.
        var initialData = allDialogueData.Find(d => d.MaskId.Equals(playerCurrentMaskId));
        if (initialData != null)
        {
            currentDialogId = initialData.DialogId;
        }
        else
        {
            Debug.LogError("【对话系统】无可用初始对话数据");
            EndDialogue();
            return;
        }
    }

    // ========== 核心校验：双重匹配（DialogId + 玩家面具） ==========
    DialogueData currentData = allDialogueData.Find(d => 
        d.DialogId.Equals(currentDialogId, StringComparison.OrdinalIgnoreCase) && 
        d.MaskId.Equals(playerCurrentMaskId, StringComparison.OrdinalIgnoreCase)
    );
    if (currentData == null)
    {
        Debug.LogError($"【对话系统】未找到当前对话ID：{currentDialogId}，对话结束");
        EndDialogue();
        return;
    }

    // NextDialogId picks the branch: empty ends the dialogue, a "bb" prefix shows choices, and
    // anything else is the DialogId of the next row. That next row's own NextDialogId of "end"
    // also ends the dialogue.
    string nextId = currentData.NextDialogId.Trim();
    if (string.IsNullOrEmpty(nextId))
    {
        Debug.Log($"【对话系统】下一句对话ID为空，对话结束");
        EndDialogue();
        return;
    }

    // 情况1：下一句是选项组（显示OptChoose按钮）
    if (nextId.StartsWith("bb", StringComparison.OrdinalIgnoreCase))
    {
        if (dialogueGroupDict.TryGetValue(currentDialogId, out DialogueGroup optionGroup))
        {
            ShowSelectButtonsByGroup(optionGroup, targetBatchKey);
        }
        else
        {
            Debug.LogError($"【对话系统】对话{currentDialogId}标记为{nextId}（显示选项），但未找到对应的选项组！");
            EndDialogue();
        }
        return;
    }

    // 情况2：下一句是普通对话（匹配面具）
    DialogueData nextData = allDialogueData.Find(d => 
        d.DialogId.Equals(nextId, StringComparison.OrdinalIgnoreCase) && 
        d.MaskId.Equals(playerCurrentMaskId, StringComparison.OrdinalIgnoreCase)
    );
    
        // 下一句为end时：结束对话、暂存数值并返回地图
    if (nextData != null)
    {
        // The "end" test looks at the row that would be shown, so that row's own text is never
        // displayed; only its NameId and MyId go into the temp archive.
        if (nextData.NextDialogId.Equals("end", StringComparison.OrdinalIgnoreCase))
        {
            // EndDialogue runs before the archive append, and the Map scene loads two seconds
            // later through a coroutine started on this component.
            EndDialogue();
            AppendTempArchive(nextData.NameId, nextData.MyId, playerCurrentMaskId, TrustValue, DoubtValue);
            StartCoroutine(LoadSceneAdditiveWithDelay("Map", 2f));
            return;
        }
        
        // 【可视化绑定】更新当前对话ID，显示对话（包含Sprite更换）
        currentDialogId = nextData.DialogId;
        ShowDialogueByData(nextData);
    }
    else
    {
        Debug.LogError($"【对话系统】未找到MyId={playerCurrentMaskId}的下一句对话ID：{nextId}，对话结束");
        EndDialogue();
    }
}


	
	// 暂存角色_面具累计数值，并追加一行到临时存档
    private void AppendTempArchive(string nameId, string myId, string maskId,float love, float doubt)
    {
        // The dictionary keeps only the latest totals per NameId_MaskId, overwriting earlier ones,
        // while the file keeps every line. Example: NameId n1, MyId b000, mask a00, love 2.5 and
        // doubt 1 append "n1,b000,a00,2.50,1.00," plus the time. An IO error is only logged, after
        // the dictionary was already updated.
        try
    {
        // 1. 拼接唯一Key
        string combinedKey = $"{nameId}_{maskId}";
        
        // 2. 记录数值到字典（传入的Trust/Doubt已是累计值，不再重复累加）
        nameIdMaskIdTotal[combinedKey] = (love, doubt);

        // 3. 格式化时间（保留秒）
        string currentTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        // 4. 构建单条CSV行
        string tempLine = $"{nameId},{myId},{maskId},{love:F2},{doubt:F2},{currentTime}";

        // 5. 追加到临时存档文件
        File.AppendAllText(tempArchivePath, tempLine + Environment.NewLine, Encoding.UTF8);
        
        // 关键日志：方便定位暂存成功与否
        Debug.Log($"【临时存档】追加行：{tempLine} | 累加后{combinedKey}：Love={nameIdMaskIdTotal[combinedKey].love}, Doubt={nameIdMaskIdTotal[combinedKey].doubt}");
    }
    catch (Exception ex)
    {
        // 关键错误日志
        Debug.LogError($"【临时存档】写入失败：{ex.Message}");
    }
    }
    
    /// <summary>
/// 通用：删除临时存档文件（应用启动/关闭时调用）
/// </summary>
private void DeleteTempArchive()
{
    // Only OnApplicationQuit calls this; Awake deletes the file directly instead.
    if (File.Exists(tempArchivePath))
    {
        File.Delete(tempArchivePath);
        Debug.Log($"【存档系统】已删除临时存档：{tempArchivePath}");
    }
    else
    {
        Debug.LogWarning($"【存档系统】临时存档文件不存在，无需删除");
    }
}

/// <summary>
/// 应用退出时删除临时存档
/// </summary>
private void OnApplicationQuit()
{
    DeleteTempArchive(); // 退出时删除临时存档
    Debug.Log($"【存档系统】应用退出，已删除临时存档");
}
	
	/// <summary>
/// 【核心】右键保存槽位 → 触发存档面板（在存档槽位处右键调用）
/// </summary>
/// <param name="slotIndex">槽位编号：0（第一个）、1（第二个）</param>
public void OnRightClickSaveSlot(int slotIndex)
{
    // 检查是否按下鼠标右键（Input.GetMouseButtonDown(1) = 右键）
    if (Input.GetMouseButtonDown(1))
    {
        // 校验槽位编号（仅支持0/1）
        if (slotIndex < 0 || slotIndex > 1)
        {
            // The slot is only accepted when called in the frame the right mouse button went down,
            // since GetMouseButtonDown is true for that single frame. Valid slots are 0 and 1.
            Debug.LogError($"【存档系统】无效槽位：{slotIndex}，仅支持0/1");
            return;
        }
        
        // 记录当前右键的槽位
        currentSaveSlot = slotIndex;
        
        // 显示存档选项面板
        saveOptionPanel.SetActive(true);
        Debug.Log($"【存档系统】弹出槽位{slotIndex}的存档选项面板");
    }
}

/// <summary>
/// 【核心】左键保存槽位 → 触发读档（在存档槽位处左键调用）
/// </summary>
/// <param name="slotIndex">槽位编号：0（第一个）、1（第二个）</param>
public void OnLeftClickSaveSlot(int slotIndex)
{
    // 校验槽位编号（仅支持0/1）
    if (slotIndex < 0 || slotIndex > 1)
    {
        Debug.LogError($"【存档系统】无效槽位：{slotIndex}");
        return;
    }
    
    // 槽位对应的读档MyId
    string targetMyId = slotIndex == 0 ? "b000" : "b001";
    // 调用读档逻辑（匹配【重新选择】按钮）
    OnClickMyIdButton(targetMyId);
    // Slot 0 maps to MyId b000 and slot 1 to b001. OnClickMyIdButton matches Archive.csv by MyId
    // and current mask only, so the stored SaveSlot column does not affect which values return.
    Debug.Log($"【存档系统】左键槽位{slotIndex} → 读档MyId={targetMyId}");
}
	
	/// <summary>
/// 存档确认 → 基于内存累计数值，生成带MyId的长久存档
/// </summary>
public void OnSaveConfirm()
{
    // 1. 隐藏存档选项面板
    saveOptionPanel.SetActive(false);
    // 校验槽位是否有效
    if (currentSaveSlot == -1 || nameIdMaskIdTotal.Count == 0)
    {
        // Saving needs a slot chosen by right click and at least one AppendTempArchive call this
        // session; otherwise nothing is written.
        Debug.LogWarning("【存档系统】无数据可存档");
        return;
    }

    // 2. 读取现有长久存档
    List<string> archiveContent = new List<string>();
    if (File.Exists(archivePath))
    {
        // The existing file is read whole and rewritten in full below, so lines that are not
        // replaced are kept.
        archiveContent = File.ReadAllLines(archivePath, Encoding.UTF8).ToList();
    }

    // 3. 确保表头存在
    if (archiveContent.Count == 0)
    {
        // A missing or empty file gets the header first, so the update loop below can start at
        // index 1.
        archiveContent.Add("NameId,MyId,MaskId,Love,Doubt,SaveSlot");
    }

    // 遍历内存字典
    foreach (var (combinedKey, values) in nameIdMaskIdTotal)
    {
        // Splitting NameId_MaskId on '_' takes the first piece as NameId and the second as MaskId.
        string[] parts = combinedKey.Split('_');
        string nameId = parts[0];
        string maskId = parts[1];
        float totalLove = values.love;
        float totalDoubt = values.doubt;
        // MyId comes from the latest temp archive line for this NameId and MaskId, or is empty
        // when none matches.
        string targetMyId = GetLastMyIdByNameIdMaskId(nameId, maskId);

        // 4. 更新存档列表（匹配则覆盖，无则新增）
        bool isMatched = false;
        // Rows match on MyId and MaskId, not NameId, and index 0 is the header. Example: an
        // existing "n1,b000,a00,1.00,0.00,0" saved again with totals 2.5 and 1 in slot 1 becomes
        // "n1,b000,a00,2.50,1.00,1".
        for (int i = 1; i < archiveContent.Count; i++)
        {
            string[] record = archiveContent[i].Split(',');
            if (record.Length >= 3 && record[1] == targetMyId && record[2] == maskId)
            {
                archiveContent[i] = $"{nameId},{targetMyId},{maskId},{totalLove:F2},{totalDoubt:F2},{currentSaveSlot}";
                isMatched = true;
                break;
            }
        }

        if (!isMatched)
        {
            archiveContent.Add($"{nameId},{targetMyId},{maskId},{totalLove:F2},{totalDoubt:F2},{currentSaveSlot}");
        }
    }

    // 5. 写入长久存档文件
    File.WriteAllLines(archivePath, archiveContent, Encoding.UTF8);

    // 6. 重置存档状态
    Debug.Log($"【长久存档】槽位{currentSaveSlot}存档完成，路径：{archivePath}");
    // Cleared so a later confirm without a new right click is refused by the check above.
    currentSaveSlot = -1;
}
	
	
	/// <summary>
/// 存档取消按钮：关闭面板，清空当前槽位
/// </summary>
public void OnSaveCancel()
{
    // 隐藏面板
    saveOptionPanel.SetActive(false);
    // 清空当前槽位（避免残留）
    currentSaveSlot = -1;
    Debug.Log($"【存档系统】取消存档");
}
/// <summary>
/// Scans the temp archive from the last line back, so the most recent end-of-dialogue entry for
/// this NameId and MaskId wins. Returns empty when the file or a match is missing.
/// </summary>
private string GetLastMyIdByNameIdMaskId(string nameId, string maskId)
    {
        if (!File.Exists(tempArchivePath))
        {
            return ""; // 无对应记录则返回空
        }

        // 读取临时存档，倒序找最后一条匹配NameId+MaskId的记录
        string[] lines = File.ReadAllLines(tempArchivePath, Encoding.UTF8);
        foreach (var line in lines.Reverse())
        {
            string[] parts = line.Split(',');
            if (parts.Length >= 3 &&
                parts[0] == nameId &&   // NameId匹配
                parts[2] == maskId)     // MaskId匹配
            {
                return parts[1]; // 返回最后出现的MyId
            }
        }

        return ""; // 无匹配则返回空
    }
	
	/// <summary>
/// 面具按钮点击：读取长久存档→赋值数值→调用OnClickObjectA加载CSV
/// </summary>
/// <param name="targetMyId">面具按钮对应的MyId（如b002）</param>
public void OnClickMyIdButton(string targetMyId)
{
    // The totals default to zero, so a MyId with no saved row for the current mask starts with
    // Trust and Doubt cleared.
    float archiveLove = 0f;
    float archiveDoubt = 0f;

    // 从长久存档文件读取数值
    if (File.Exists(archivePath))
    {
        string[] archiveLines = File.ReadAllLines(archivePath, Encoding.UTF8);
        
            // 匹配第一条对应的数值（MyId+MaskId）
            foreach (var line in archiveLines)
        {
            string[] parts = line.Split(',');
            // The first matching line wins. A column that fails to parse leaves that total at 0,
            // since TryParse writes 0 on failure.
            if (parts.Length >= 5 && parts[1] == targetMyId && parts[2] == playerCurrentMaskId)
            {
                // 转换数值（带小数）
                float.TryParse(parts[3], out archiveLove);
                float.TryParse(parts[4], out archiveDoubt);
                break;
            }
        }
    }

    // 赋值到Love和Doubt
    TrustValue = archiveLove;
    DoubtValue = archiveDoubt;
    UpdateDoubtAndTrustText();
    
    Debug.Log($"【存档恢复】MyId={targetMyId}, MaskId={playerCurrentMaskId} | Love={archiveLove}, Doubt={archiveDoubt}");
        // 调用原OnClickObjectA逻辑
    OnClickObjectA(targetMyId);
}
	
	/// <summary>
/// 【核心】更新锁的解锁状态（修改内存中的数据）
/// </summary>
/// <param name="lockKey">锁的key（如lock01）</param>
/// <param name="isUnlocked">true=解锁，false=锁定</param>
public void UpdateLockedStatus(string lockKey, bool isUnlocked)
{
    // 1. 校验lockKey合法性
    if (string.IsNullOrEmpty(lockKey) || !lockKey.StartsWith("lock", StringComparison.OrdinalIgnoreCase))
    {
        // The prefix test ignores case, but the dictionary lookup below is case-sensitive, so the
        // key must be spelled exactly as in Locked.csv.
        Debug.LogError($"【解锁系统】无效的lockKey：{lockKey}");
        return;
    }

    if (lockedOptionDict.ContainsKey(lockKey))
    {
        // 内存中修改对应lockKey的解锁状态（核心！）
        lockedOptionDict[lockKey].Locked = isUnlocked ? 1 : 0;
        // 同步修改列表数据（确保字典和列表一致）
        var itemInList = lockedOptionList.FirstOrDefault(d => d.LockKey == lockKey);
        // Both the dictionary entry and the first list entry with this key are set; for a key that
        // occurs once, they are the same object.
        if (itemInList != null)
        {
            itemInList.Locked = isUnlocked ? 1 : 0;
        }
        Debug.Log($"【解锁系统】内存中更新lockKey[{lockKey}] → 解锁状态：{isUnlocked}");
    }
    else
    {
        Debug.LogError($"【解锁系统】lockKey[{lockKey}]不存在于CSV解析数据中！");
        return;
    }

    // 将内存修改同步写入Locked.csv文件
    WriteLockedDataToCsv();
}

/// <summary>
/// 【辅助】同步内存解锁数据到Locked.csv文件
/// </summary>
private void WriteLockedDataToCsv()
{
    // Rewrites Locked.csv line by line, replacing only the third column of rows whose first column
    // is a known key. Blank lines are dropped and lines with fewer than three columns are copied
    // unchanged. Any exception is only logged.
    try
    {
        string csvPath = Path.Combine(Application.persistentDataPath, "Locked.csv");
        if (!File.Exists(csvPath))
        {
            Debug.LogError($"【写入失败】Locked.csv不存在：{csvPath}");
            return;
        }

        // 读取原文件所有行（保留表头和格式）
        string[] originalLines = File.ReadAllLines(csvPath, Encoding.UTF8);
        // A header-only file is left untouched.
        if (originalLines.Length <= 1)
        {
            Debug.LogError($"【写入失败】Locked.csv无数据行：{csvPath}");
            return;
        }

        // 构建新内容（保留表头，逐行更新数据）
        StringBuilder newContent = new StringBuilder();
        // 保留表头行
        newContent.AppendLine(originalLines[0]);

        // 遍历数据行，按内存状态更新解锁列
        for (int i = 1; i < originalLines.Length; i++)
        {
            string line = originalLines[i].Trim();
            if (string.IsNullOrEmpty(line))
            {
                continue;
            }

            // 拆分列（兼容空行/少列）
            string[] parts = line.Split(',');
            if (parts.Length < 3)
            {
                newContent.AppendLine(line); // 保留原格式
                continue;
            }

            string lockKey = parts[0].Trim();
            // 从内存字典获取最新解锁状态
            if (lockedOptionDict.TryGetValue(lockKey, out var lockData))
            {
                // Example: the line "lock01,X,0" with lock01 unlocked in memory becomes
                // "lock01,X,1"; any columns after the third are kept.
                parts[2] = lockData.Locked.ToString(); // 修改Locked列为内存状态（1=解锁，0=锁定）
                Debug.Log($"【写入成功】修改{lockKey} → Locked列设为{parts[2]}");
            }

            // 拼接回CSV行格式
            string newLine = string.Join(",", parts);
            newContent.AppendLine(newLine);
        }

        // 写入文件（覆盖原文件，UTF8编码）
        File.WriteAllText(csvPath, newContent.ToString(), Encoding.UTF8);
        Debug.Log($"【写入完成】Locked.csv已更新 → 路径：{csvPath}");
    }
    catch (Exception ex)
    {
        Debug.LogError($"【写入失败】修改Locked.csv异常：{ex.Message}");
    }
}

/// <summary>
/// 重新加载Locked.csv数据到内存
/// </summary>
private void ReloadLockedCsvData()
{
    // 清空旧数据
    lockedOptionList.Clear();
    // Both lock tables are cleared first, so a missing file leaves them empty, and every lock key
    // in a Choice is then treated as unknown.
    lockedOptionDict.Clear();
    
    // 查找可写路径的CSV文件
    string csvPath = Path.Combine(Application.persistentDataPath, "Locked.csv");
    if (!File.Exists(csvPath))
    {
        Debug.LogError($"【重新加载失败】可写路径下无Locked.csv！路径：{csvPath}");
        return;
    }

    // 读取最新文件内容
    string csvContent = File.ReadAllText(csvPath, Encoding.UTF8);
    // 重新解析数据
    ParseLockedCsvContent(csvContent);
    Debug.Log($"【重新加载成功】读取Locked.csv → 数据量：{lockedOptionList.Count}");
}


    /// <summary>
    /// Splits on both '\r' and '\n' and removes empty entries, so CRLF files and blank lines create
    /// no empty rows; the first remaining line is treated as the header. A non-numeric third column
    /// counts as 0, meaning locked. For a repeated key, the dictionary keeps the first row while
    /// the list keeps all rows.
    /// </summary>
    private void ParseLockedCsvContent(string csvContent)
    {
        // 按行拆分（兼容\r\n和\n格式）
        string[] rows = csvContent.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        if (rows.Length <= 1)
        {
            Debug.LogWarning("【解锁系统】CSV内容为空或无数据行");
            return;
        }

        // 跳过表头（第一行），从第二行开始解析
        for (int i = 1; i < rows.Length; i++)
        {
            string row = rows[i].Trim();
            if (string.IsNullOrEmpty(row)) continue;

            // 按逗号拆分列（确保至少3列：lock编号/展示文本/解锁状态）
            string[] parts = row.Split(',');
            if (parts.Length < 3)
            {
                continue;
            }

            // 核心赋值：对照CSV结构
            string lockKey = parts[0].Trim(); // lock编号（第一列）
            string showText = parts[1].Trim(); // 展示编号（第二列，可选）
            // 解析锁状态（0=锁定，1=解锁，强制转int）
            int locked = int.TryParse(parts[2].Trim(), out int lockValue) ? lockValue : 0; // 解锁状态（第三列）

            // 构建单条数据
            LockedOptionData lockData = new LockedOptionData(lockKey, showText, locked);
            lockedOptionList.Add(lockData);
            // 构建快速查询字典（key=lock编号）
            if (!lockedOptionDict.ContainsKey(lockKey))
            {
                lockedOptionDict.Add(lockKey, lockData);
            }
        }
    }

/// <summary>
/// 延迟叠加加载场景（如地图Map）
/// </summary>
/// <param name="sceneName">场景名（需在Build Settings添加）</param>
/// <param name="delaySeconds">延迟秒数（默认2秒）</param>
private IEnumerator LoadSceneAdditiveWithDelay(string sceneName, float delaySeconds = 2f)
{
    // 校验场景名
    if (string.IsNullOrEmpty(sceneName))
    {
        Debug.LogError("【对话系统】场景名称为空，无法加载！");
        yield break;
    }

    // 第一步：延迟指定时间（协程等待）
    yield return new WaitForSeconds(delaySeconds);

    // 第二步：检查是否已加载，避免重复加载
    Scene targetScene = SceneManager.GetSceneByName(sceneName);
    // Checked after the wait, so a scene with this name that was loaded during the delay is not
    // loaded a second time.
    if (targetScene.isLoaded)
    {
        Debug.Log($"【对话系统】场景{sceneName}已加载，无需重复加载");
        yield break;
    }

    // 第三步：叠加加载场景
    SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
    Debug.Log($"【对话系统】延迟{delaySeconds}秒后，叠加加载场景：{sceneName}");
}
	
	/// <summary>
/// 根据对话数据更换TargetImage的Sprite
/// </summary>
/// <param name="data">包含SpriteId的对话数据</param>
/// <returns>更换成功返回true，失败返回false</returns>
private bool ChangeTargetImageByDialogueData(DialogueData data)
{
    // 基础校验
    if (data == null)
    {
        // Every failure only logs and returns false; ShowDialogueByData ignores the result, so the
        // previous sprite stays visible.
        Debug.LogError($"【Sprite更换】DialogueData为空！");
        return false;
    }
    if (TargetImage == null)
    {
        Debug.LogError($"【Sprite更换】TargetImage未赋值！请在Inspector绑定Image组件");
        return false;
    }
    if (SpriteList == null || SpriteList.Count == 0)
    {
        Debug.LogError($"【Sprite更换】SpriteList为空！请在Inspector添加Sprite");
        return false;
    }
    if (string.IsNullOrEmpty(data.SpriteId))
    {
        Debug.LogError($"【Sprite更换】当前对话Data的SpriteId为空！DialogId：{data.DialogId}");
        return false;
    }

    // 解析SpriteId（CSV中是字符串格式的数字，如"0"、"95"）
    if (!int.TryParse(data.SpriteId, out int spriteIndex))
    {
        Debug.LogError($"【Sprite更换】SpriteId解析失败！值：{data.SpriteId} | DialogId：{data.DialogId}");
        return false;
    }

    // 检查索引是否在SpriteList范围内
    if (spriteIndex < 0 || spriteIndex >= SpriteList.Count)
    {
        // Example: SpriteId "3" with five sprites shows SpriteList[3], while "7" fails here
        // because the valid indexes are 0 to 4.
        Debug.LogError($"【Sprite更换】SpriteId:{spriteIndex}超出范围！SpriteList总数：{SpriteList.Count} | DialogId：{data.DialogId}");
        return false;
    }

    // 核心：更换TargetImage的Sprite
    TargetImage.sprite = SpriteList[spriteIndex];
    Debug.Log($"【Sprite更换】成功！DialogId:{data.DialogId} → SpriteId:{spriteIndex} → Sprite名称：{SpriteList[spriteIndex].name}");
    return true;
}

/// <summary>
/// 加载下一句对话（接收btnNum，计算AfterChoiceId）
/// </summary>
/// <param name="btnNum">按钮编号（1-3）</param>
public void LoadNextDialogueAfterSelect(int btnNum)
{
    // Indexes OptionList, the group's full option list, not the drawn batch, so buttons 1 to 3
    // select its first three options. This path does no threshold test and no unlocking, unlike
    // OnChoiceClick.
    if (isDialogEnd) return;
    
    // 第一步：从dialogueGroupDict中获取当前对话的选项组
    if (!dialogueGroupDict.TryGetValue(currentDialogId, out DialogueGroup optionGroup))
    {
        Debug.LogError($"【对话系统】未找到对话{currentDialogId}的选项组，无法跳转");
        EndDialogue();
        return;
    }

    // 校验按钮编号有效性
    if (btnNum - 1 >= optionGroup.OptionList.Count)
    {
        // OnSelectButtonClick already limits btnNum to 1-3. This check covers smaller groups:
        // button 3 with only two options ends the dialogue.
        Debug.LogError($"【对话系统】选项组{currentDialogId}无第{btnNum}个选项，仅{optionGroup.OptionList.Count}个");
        EndDialogue();
        return;
    }

    // 第二步：根据btnNum获取对应选项对象（核心：按按钮编号取选项）
    DialogueData selectedOption = optionGroup.OptionList[btnNum - 1];
    if (selectedOption == null)
    {
        Debug.LogError($"【对话系统】选项组{currentDialogId}的第{btnNum}个选项为空！");
        EndDialogue();
        return;
    }

    // 第三步：累加选项的Love和Doubt值
    TrustValue += selectedOption.Love;
    DoubtValue += selectedOption.Doubt;
    // 防负数（如果开启）
    if (isValueMin0)
    {
        TrustValue = Mathf.Max(0, TrustValue);
        DoubtValue = Mathf.Max(0, DoubtValue);
    }
    UpdateDoubtAndTrustText();
    Debug.Log($"【对话系统】选择选项{btnNum} → Trust{selectedOption.Love}（当前{TrustValue}），Doubt{selectedOption.Doubt}（当前{DoubtValue}）");

    // 第四步：获取选项的AfterChoiceId（选项跳转的核心标识）
    string afterChoiceId = selectedOption.AfterChoiceId.Trim();
    // 校验AfterChoiceId有效性
    if (string.IsNullOrEmpty(afterChoiceId))
    {
        Debug.Log($"【对话系统】选项AfterChoiceId为空，对话结束");
        EndDialogue();
        return;
    }

    // 第五步：双重校验（AfterChoiceId + 玩家面具）查找对话行并显示
    DialogueData nextData = allDialogueData.Find(d => 
        d.MaskId.Equals(playerCurrentMaskId, StringComparison.OrdinalIgnoreCase) &&
        d.DialogId.Equals(afterChoiceId, StringComparison.OrdinalIgnoreCase)
    );

    // The cursor only moves when the target row exists for this mask; otherwise the dialogue ends.
    if (nextData != null)
    {
        // 更新当前对话ID为目标对话ID
        currentDialogId = afterChoiceId;
        // 【可视化绑定】显示目标对话（包含Sprite更换）
        ShowDialogueByData(nextData);
    }
    else
    {
        Debug.LogError($"【对话系统】未找到MaskId={playerCurrentMaskId}且DialogId={afterChoiceId}的对话行，请检查配表！");
        EndDialogue();
    }
}

	
	/// <summary>
    /// 按Dialog显示对话内容
    /// </summary>
    private void ShowDialogueByData(DialogueData data)
    {
        // TypewriterEffect clears and retypes TMP_Content right after this, so an empty Dialog
        // replaces the placeholder with an empty string.
        TMP_Name.text = string.IsNullOrEmpty(data.Name) ? "未知角色" : data.Name;
        TMP_Title.text = string.IsNullOrEmpty(data.Pos) ? "未知称谓" : data.Pos;
        TMP_Content.text = string.IsNullOrEmpty(data.Dialog) ? "无对话内容" : data.Dialog;

        // ========== 可视化绑定：更换Sprite ==========
        ChangeTargetImageByDialogueData(data);
		
        // 启动打印协程
        if (typewriterCoroutine != null)
        {
            // Stopping the previous typing keeps two coroutines from writing TMP_Content at the
            // same time.
            StopCoroutine(typewriterCoroutine); // 停止之前的打印效果
        }
        typewriterCoroutine = StartCoroutine(TypewriterEffect(data.Dialog));
    }

	/// <summary>
    /// 显示选择按钮并绑定文案
    /// </summary>
    private void ShowSelectButtonsByGroup(DialogueGroup group, string batchKey = "bb0")
    {
		// 记录当前要请求的批次键
        targetBatchKey = batchKey;
		
        // The buttons and any legacy Text children are cleared before drawing. The TMP labels in
        // choiceTexts are only overwritten for buttons that receive an option.
        MainButton.gameObject.SetActive(false);

        // 隐藏所有按钮+清空所有文本
        foreach (var btn in choiceButtons)
        {
            btn.gameObject.SetActive(false);
            // 清空文本
            Text btnText = btn.GetComponentInChildren<Text>();
            if (btnText != null)
            {
                btnText.text = "";
            }
        }

        // 获取当前对话的批次数据（按bb+批次号取）
        if (!dialogueBbBatches.TryGetValue(group.NormalDialog.DialogId, out var currentBatchDict))
        {
            Debug.LogError($"【对话系统】未找到对话[{group.NormalDialog.DialogId}]的批次数据");
            return;
        }

        // 按targetBatchKey（bb0/bb1/...）获取选项，默认bb0
        if (!currentBatchDict.TryGetValue(targetBatchKey, out var currentShowOptions))
        {
            // An unknown key falls back to bb0, and to an empty list when bb0 is also missing, in
            // which case no button is shown.
            Debug.LogWarning($"【对话系统】批次[{targetBatchKey}]无选项，默认加载bb0");
            currentShowOptions = currentBatchDict.GetValueOrDefault("bb0", new List<DialogueData>());
        }

        // 绑定选项：只渲染当前批次的最多3个选项（动态适配，不硬编码）
        for (int i = 0; i < currentShowOptions.Count; i++)
        {
            // 只处理按钮数量上限（防止当前批次选项数>按钮数）
            if (i >= choiceButtons.Count)
            {
                break;
            }
            DialogueData option = currentShowOptions[i];
            // 展示当前批次的选项按钮
            choiceButtons[i].gameObject.SetActive(true);

            string finalOptionText = "";
            // A Choice starting with "lock" is a key into Locked.csv. A value of 1 shows its
            // ShowText, any other value hides the button, and an unknown key leaves the button
            // shown with empty text.
            string choiceValue = option.Choice.Trim();

            // 【核心逻辑：读取Choice列，判断是否是锁定key】
            if (choiceValue.StartsWith("lock", StringComparison.OrdinalIgnoreCase))
            {
                string lockKey = choiceValue;
                // 从Locked.csv的解析结果匹配锁状态
                if (lockedOptionDict.TryGetValue(lockKey, out LockedOptionData lockedData))
                {
                    if (lockedData.Locked == 1) // 已解锁 → 显示show值
                    {
                        finalOptionText = lockedData.ShowText; // 第二列的show值
                    }
                    else // 未解锁 → 隐藏按钮
                    {
                        if (string.IsNullOrEmpty(finalOptionText))
                        {
                          choiceButtons[i].gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    Debug.LogWarning($"【对话系统】Locked.csv中无{lockKey}，选项文本为空");
                }
            }
            else
            {
                // 不是锁定key → 直接显示原Choice文本（正常选项）
                finalOptionText = choiceValue;
            }

            // 优先使用绑定的文案组件
            if (i < choiceTexts.Count)
            {
                choiceTexts[i].text = finalOptionText;
            }
            else
            {
                // 动态查按钮文本（无choiceTexts场景）
                Text btnTextComp = choiceButtons[i].GetComponentInChildren<Text>();
                if (btnTextComp != null)
                {
                    btnTextComp.text = finalOptionText;
                }
            }

            // 开启计时器
			StartTimer();

            // 绑定选项点击事件（先解除所有旧事件，防止重复绑定）
            choiceButtons[i].onClick.RemoveAllListeners();
            // StartTimer runs once per drawn option, restarting from zero each time. The lambda
            // captures this iteration's option. The listener list is cleared first, so redraws do
            // not stack handlers.
            choiceButtons[i].onClick.AddListener(() => OnChoiceClick(option));
        }
    }
	
	/// <summary>
/// 选项点击事件（校验+解锁+跳转）
/// </summary>
private void OnChoiceClick(DialogueData selectedOption)
{
    // 基础校验
    if (isDialogEnd || selectedOption == null)
    {
        // Order: add the totals, test the threshold on the chosen option row's own DoubtEnd,
        // unlock, then jump. A threshold hit skips both the unlock and the jump.
        Debug.LogWarning("【对话系统】对话已结束或选中的选项为空，跳过处理");
        return;
    }

    StopTimer(); // 停止计时器
    _isTimeoutTriggered = false;

    // ========== 数值累加 + Doubt防负数防护 ==========
    TrustValue += selectedOption.Love;
    DoubtValue += selectedOption.Doubt;
    // 防负数（如果开启）
    if (isValueMin0)
    {
        // Example: Trust 1 and an option with Love -3 give -2, clamped to 0 when isValueMin0 is
        // set.
        TrustValue = Mathf.Max(0, TrustValue);
        DoubtValue = Mathf.Max(0, DoubtValue);
    }
    UpdateDoubtAndTrustText();
    Debug.Log($"【对话系统】选择选项 → Choice：{selectedOption.Choice} | " +
              $"Trust变化：{selectedOption.Love}（当前：{TrustValue}） | " +
              $"Doubt变化：{selectedOption.Doubt}（当前：{DoubtValue}） | " +
              $"阈值DoubtEnd：{selectedOption.DoubtEnd}");

    // ========== 核心：阈值校验==========
    if (CheckDoubtThreshold(selectedOption))
    {
        Debug.Log($"【对话系统】选项触发怀疑值阈值，终止后续跳转");
        return;
    }

    // ========== 解锁逻辑：基于Locked列（lock编号）判断 ==========
    string unlockKey = selectedOption.Locked?.Trim() ?? ""; // 读取Locked列的解锁key（lock01等）
    
    // An option's Locked column names a lock that opens when the option is chosen. Unlocking
    // writes the file and redraws the current batch; if the target row exists, the jump below then
    // hides the buttons again.
    if (!string.IsNullOrEmpty(unlockKey) && unlockKey.StartsWith("lock", StringComparison.OrdinalIgnoreCase))
    {
        // 查找匹配的解锁数据
        if (lockedOptionDict.TryGetValue(unlockKey, out LockedOptionData lockData))
        {
            if (lockData.Locked != 1) // 未解锁 → 执行解锁
            {
                lockData.Locked = 1;
                var itemInList = lockedOptionList.FirstOrDefault(item => item.LockKey == unlockKey);
                if (itemInList != null) itemInList.Locked = 1;
                
                Debug.Log($"【解锁成功】点击Choice[{selectedOption.Choice}] → 解锁{unlockKey}（内存状态设为1）");
                WriteLockedDataToCsv();
                
                // The redraw reuses the remembered batch key, so the unlocked option appears in
                // the same batch.
                if (dialogueGroupDict.TryGetValue(currentDialogId, out var currentGroup))
                {
                    ShowSelectButtonsByGroup(currentGroup, targetBatchKey);
                }
            }
            else // 已解锁 → 提示
            {
                Debug.Log($"【解锁提示】{unlockKey}已解锁，无需重复处理");
            }
        }
        else // 未找到对应lock数据 → 报错
        {
            Debug.LogWarning($"【解锁失败】Choice[{selectedOption.Choice}]对应的{unlockKey}不在Locked.csv中");
        }
    }
    else // 无解锁key → 仅日志提示
    {
        Debug.Log($"【解锁提示】Choice[{selectedOption.Choice}]无对应解锁key（Locked列为空/非lock开头）");
    }

    // ========== 执行跳转 ==========
    string afterChoiceId = selectedOption.AfterChoiceId?.Trim() ?? "";
    if (string.IsNullOrEmpty(afterChoiceId))
    {
        Debug.Log($"【对话系统】选项AfterChoiceId为空，对话结束");
        EndDialogue();
        return;
    }

    // 双重校验查找目标对话
    DialogueData nextData = allDialogueData.Find(d => 
        d.MaskId.Equals(playerCurrentMaskId, StringComparison.OrdinalIgnoreCase) &&
        d.DialogId.Equals(afterChoiceId, StringComparison.OrdinalIgnoreCase)
    );

    if (nextData != null)
    {
        currentDialogId = afterChoiceId;
        // 【可视化绑定】显示目标对话（包含Sprite更换）
        ShowDialogueByData(nextData);
        
        // 隐藏选项按钮
        foreach (var btn in choiceButtons)
        {
            btn.gameObject.SetActive(false);
        }
        foreach (var textComp in choiceTexts)
        {
            textComp.text = "";
        }
        StopTimer(); // 停止解锁后重新显示选项时启动的计时器
        // The main button returns so the player can continue from the target row through its
        // NextDialogId.
        MainButton.gameObject.SetActive(true);
        Debug.Log($"【对话系统】选项跳转成功 → 目标DialogId：{afterChoiceId}");
    }
    else
    {
        Debug.LogError($"【对话系统】未找到MaskId={playerCurrentMaskId}且DialogId={afterChoiceId}的对话行");
        EndDialogue();
    }
	
}

// 初始化Locked.csv（首次启动时复制到可写路径）
    private void InitLockedCsvFile()
    {
        // An existing persistent copy is never overwritten, so unlocks written by
        // WriteLockedDataToCsv persist between runs.
        string persistentPath = Path.Combine(Application.persistentDataPath, "Locked.csv");
        // 仅当可写路径无文件时，才从StreamingAssets复制（避免覆盖玩家已解锁的数据）
        if (!File.Exists(persistentPath))
        {
            string streamingPath = Path.Combine(Application.streamingAssetsPath, "Locked.csv");
            string csvContent = "";

            try
            {
                // 适配不同平台读取StreamingAssets
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WebGLPlayer)
                {
                    // On Android and WebGL, StreamingAssets is read through UnityWebRequest; the
                    // loop below waits on the main thread until the request completes.
                    using (UnityWebRequest www = UnityWebRequest.Get(streamingPath))
                    {
                        www.SendWebRequest();
                        while (!www.isDone) { }
                        if (www.result != UnityWebRequest.Result.Success)
                        {
                            Debug.LogError($"【初始化失败】读取StreamingAssets的Locked.csv失败：{www.error}");
                            return;
                        }
                        csvContent = www.downloadHandler.text;
                    }
                }
                else // PC/Mac/编辑器
                {
                    if (!File.Exists(streamingPath))
                    {
                        Debug.LogError($"【初始化失败】StreamingAssets中未找到Locked.csv！路径：{streamingPath}");
                        return;
                    }
                    csvContent = File.ReadAllText(streamingPath, Encoding.UTF8);
                }

                // 写入可写路径（UTF8编码）
                File.WriteAllText(persistentPath, csvContent, Encoding.UTF8);
                Debug.Log($"【初始化成功】Locked.csv已从StreamingAssets复制到：{persistentPath}");
            }
            catch (Exception ex)
            {
                // Errors are only logged; ReloadLockedCsvData then finds no file and leaves the
                // lock tables empty.
                Debug.LogError($"【初始化失败】复制Locked.csv失败：{ex.Message}");
            }
        }
        else
        {
            Debug.Log($"【初始化】可写路径已存在Locked.csv，无需复制");
        }
    }

	/// <summary>
    /// 隐藏选择按钮
    /// </summary>
    public void HideSelectButtons()
    {
        SelectBtn1.gameObject.SetActive(false);
        SelectBtn2.gameObject.SetActive(false);
        SelectBtn3.gameObject.SetActive(false);
		
		// 恢复主按钮显示（只恢复显示，按钮事件在BindButtonEvents中绑定）
        MainButton.gameObject.SetActive(true);
		
        StopTimer(); // 停止计时器
    }
	
	/// <summary>
    /// 更新数值显示（独立组件显示）
    /// </summary>
    public void UpdateDoubtAndTrustText()
    {
        // 更新怀疑值显示
        TMP_Doubt.text = $"怀疑值：{DoubtValue.ToString($"F{floatShowDigit}")}";
    }
	
	/// <summary>
    /// 开启计时器（选项显示时启动）
    /// </summary>
    private void StartTimer()
    {
        // Resetting the time and the flag gives each drawn batch a fresh ten seconds and at most
        // one Doubt penalty.
        _timer = 0f;
        _isTimerRunning = true;
        _isTimeoutTriggered = false; // 重置超时标记
        // 仅初始化显示，不提前扣分
        TMP_Timer.text = $"剩余时间：{TIMEOUT_DURATION.ToString($"F{floatShowDigit}")}s";
        Debug.Log($"【计时器】启动10秒倒计时");
    }
	
	/// <summary>
    /// 停止计时器
    /// </summary>
    private void StopTimer()
    {
        _isTimerRunning = false;
        _timer = 0f;
        TMP_Timer.text = "剩余时间：0.0s";
        _isTimeoutTriggered = false; // 停止计时器（选完选项）时，标记归0
        Debug.Log("【计时器】停止倒计时");
    }
	/// <summary>
    /// 重置计时器
    /// </summary>
	public void ResetTimer()
    {
        // Sets elapsed time to zero but leaves _isTimerRunning unchanged; while the timer runs,
        // the next Update replaces this elapsed-time label with remaining time.
        _timer = 0f;
        TMP_Timer.text = $"计时：{_timer.ToString($"F{floatShowDigit}")}s";
    }
	/// <summary>
    /// 供外部显示对话UI组件
    /// </summary>
	public void StartDialogueManually()
    {
		// UI state is reset only when the previous dialogue ended. InitDialogueData empties
		// currentDialogId, so the first main button click takes the mask's first row as the cursor
		// and shows whatever its NextDialogId leads to.
		if (isDialogEnd)
        {
            isDialogEnd = false; // 允许重新开启
            // 重置对话进度
            InitUIState();
        }
        
        DialoguePanel.SetActive(true);
        InitDialogueData();
    }
	
	/// <summary>
    /// 对话结束处理
    /// </summary>
private void EndDialogue()
    {
        // Hides the controls and the panel and stops the timer, but keeps currentDialogId, the
        // totals and the lock state. A start method must clear isDialogEnd before the buttons work
        // again.
        isDialogEnd = true;
        this.MainButton.gameObject.SetActive(false);
        foreach (Button btn in this.choiceButtons)
        {
            btn.gameObject.SetActive(false);
        }
        
        StopTimer(); // 停止计时器
		MainButton.gameObject.SetActive(false);
		
		// 关闭对话面板
        if (DialoguePanel != null)
        {
            DialoguePanel.SetActive(false);
            Debug.Log($"【对话系统】NextDialogId为空/end，已关闭对话面板");
        }
    }
	
	// ========== 扩展方法 ==========
    /// <summary>
    /// 切换玩家面具
    /// </summary>
    public void SetPlayerMaskId(string newMaskId)
    {
        // Reparses everything for the new mask and clears the cursor, so the next main button
        // click starts from that mask's first row. TrustValue and DoubtValue are kept.
        playerCurrentMaskId = newMaskId;
        // 重新开启对话面板
        isDialogEnd = false;
        DialoguePanel.SetActive(true);
        // 重新加载对应面具的对话
        InitDialogueData();
    }
	
	  // 外部可直接调用修改怀疑值
    public void SetDoubtValue(float value)
    {
        // 防负数（如果开启）
            DoubtValue = isValueMin0 ? Mathf.Max(0, value) : value;
        // No threshold test runs here; if the dialogue is active, Update ends it on a later frame
        // once the value reaches the current row's DoubtEnd.
        UpdateDoubtAndTrustText();
    }
    
    /// <summary>
    /// 外部快捷设置信任值（随时调用）
    /// </summary>
    public void SetTrustValue(float value)
    {
    TrustValue = isValueMin0 ? Mathf.Max(0, value) : value;
        UpdateDoubtAndTrustText();
    }
	
	/// <summary>
	/// Zeroing DoubtValue before EndDialogue makes the threshold condition false on later frames,
	/// even after a start method clears isDialogEnd.
	/// </summary>
	private void Died()
	{ 
	DoubtValue = 0f; // 怀疑值清零
	EndDialogue();
	}
	
	// 核心阈值检测（三种入口复用）
    private bool CheckDoubtThreshold(DialogueData currentData)
    {
        // 校验：当前数据无效 或 DoubtEnd≤0（未配置阈值）
        if (currentData == null || currentData.DoubtEnd <= 0f)
        {
            // Called with the current row by OnMainButtonClick and with the chosen option row by
            // OnChoiceClick. Example: DoubtEnd 5, DoubtValue 4.5, then an option with Doubt 1
            // gives 5.5, so DoubtDialog is shown and the dialogue ends.
            return false;
        }

        // 核心判定：DoubtValue ≥ DoubtEnd（前置条件：DoubtValue已通过选项/普通文本更新）
        if (DoubtValue >= currentData.DoubtEnd)
        {
            Debug.Log($"【阈值触发】DoubtValue：{DoubtValue} ≥ DoubtEnd：{currentData.DoubtEnd} | DoubtDialog：{currentData.DoubtDialog}");
            
            // 第一步：直接展示当前怀疑值超标时展示的对话：DoubtDialog
           string doubtEndDialog = string.IsNullOrEmpty(currentData.DoubtDialog) ? "你的怀疑值过高，对话结束！" : currentData.DoubtDialog;
            TMP_Content.text = doubtEndDialog;
            // 同步展示对话行的角色/称谓（防空）
            TMP_Name.text = currentData.Name ?? "未知角色";
            TMP_Title.text = currentData.Pos ?? "未知称谓";
            Debug.Log($"【文案显示】已设置TMP_Content：{doubtEndDialog}");
            
    // 第二步：隐藏所有选项按钮+计时器+主按钮
        MainButton.gameObject.SetActive(false);
        foreach (var btn in choiceButtons)
        {
            btn.gameObject.SetActive(false);
        }
        StopTimer();
            // 调用Died()结束对话
            Died();
            UpdateDoubtAndTrustText();
            Debug.Log($"【数值清零】DoubtValue已清零：{DoubtValue}");
            
            // 锁定对话
            isDialogEnd = true;
            return true;
        }

        return false;
    }
	
	/// <summary>
	/// Starts at the row whose MyId is targetId for the current mask. InitDialogueData clears the
	/// stored ID, and FindAndShowStartDialog then sets the cursor to the found row's DialogId.
	/// </summary>
	public void OnClickObjectA(string targetId)
    {
        if (string.IsNullOrEmpty(targetId))
        {
            Debug.LogWarning("【对话系统】目标对话ID为空，无法启动对话");
            return;
        }
        
        if (isDialogEnd)
        {
            isDialogEnd = false;
            InitUIState();
        }
        
        // 设置对话ID（此时currentDialogId将不再为空）
        currentDialogId = targetId;
        Debug.Log($"【对话系统】已设置起始对话ID：{targetId}（Dialogue.csv第一列）");
        
        // 显示UI并加载配表
        DialoguePanel.SetActive(true);
        InitDialogueData();
        
        // ========== 核心：按MyId查找起始对话 ==========
        FindAndShowStartDialog(targetId);
    }
	
	 /// <summary>
    /// 协程：逐字打印对话内容（打字效果）
    /// </summary>
    /// <param name="fullText">要打印的完整文本</param>
    private IEnumerator TypewriterEffect(string fullText)
{
    // 清空初始文本
    TMP_Content.text = "";
    // 记录当前完整文本
    currentFullText = fullText;

    // 逐字打印，每打印一个字就播放音效
    for (int i = 0; i <= fullText.Length; i++)
    {
        // 显示当前字符
        TMP_Content.text = fullText.Substring(0, i);
        
        // ===== 核心：每打印一个字，播放一次低延迟音效 =====
        AudioSource.PlayOneShot(audioClip);
        
        // 等待打印间隔
        yield return new WaitForSeconds(typeSpeed);
    }
    // The loop runs Length + 1 steps, from the empty string to the full text, each playing
    // audioClip and waiting typeSpeed seconds. A 20-character line takes 21 × 0.05 = 1.05 s.
    // Clearing the reference lets the next main button click advance.
    typewriterCoroutine = null; // 打印完成，清空协程引用
}

	//存储对话配表单行的所有核心数据
	[Serializable]
    public class DialogueData
    {
        /// <summary>
        /// Each field matches a column index in InitDialogueData: MyId 0, NameId 1, Name 2, Pos 4,
        /// SpriteId 5, MaskId 6, DialogId 8.
        /// </summary>
        public string MyId;          // 第1列：MyId
        public string NameId;
        public string SpriteId;
        public string MaskId;
        public string Name;          // 角色名
        public string Pos;           // 角色称谓
        public string DialogId;      // 当前对话ID
        public string Dialog;        // 对话内容（Dialog列，最终展示到TMP_Content）
        /// <summary>
        /// A "bb" prefix marks this row as the core of an option group. On the row being reached,
        /// "end" ends the dialogue and writes the temp archive.
        /// </summary>
        public string NextDialogId;  // 下一句对话ID（核心跳转标记）
        /// <summary>
        /// Links an option row to the DialogId of its core row.
        /// </summary>
        public string BeforeChoiceId;// 选项前ID（所属选项组标记）
        public string Choice;        // 选项文本
        public string AfterChoiceId; // 选项后ID（选项跳转的目标对话ID，核心标识）
        public float Love;           // 信任值
        public float Doubt;          // 怀疑值
        /// <summary>
        /// Zero or below disables the threshold for this row.
        /// </summary>
        public float DoubtEnd;       // 怀疑值阈值
        public string DoubtDialog;   // 怀疑阈值时的对话
        /// <summary>
        /// Lock key that becomes unlocked when this option is chosen; this is a string, unlike the
        /// 0/1 flag LockedOptionData.Locked.
        /// </summary>
        public string Locked;        // 锁定状态（lock编号，用于链式解锁）
    }

	// 辅助类：选项组（NextDialogId=bb时的选项集合）
    public class DialogueGroup
    {
        public DialogueData NormalDialog; // 核心对话（NextDialogId=bb）
        /// <summary>
        /// Same rows, in the same order, as that core row's batches in dialogueBbBatches taken one
        /// after another.
        /// </summary>
        public List<DialogueData> OptionList; // 选项列表
    }

	// 辅助类：关联Locked.csv（锁名 → 解锁状态 → 显示值）
    [Serializable]
    public class LockedOptionData
    {
        public string LockKey;    // lock编号（如lock01）
        public string ShowText;   // 展示编号
        /// <summary>
        /// Only 1 counts as unlocked when options are drawn; any other number hides a lock option.
        /// </summary>
        public int Locked;       // 解锁状态（0=锁定，1=解锁）

        public LockedOptionData(string lockKey, string showText, int locked)
        {
            LockKey = lockKey;
            ShowText = showText;
            Locked = locked;
        }
    }
}
