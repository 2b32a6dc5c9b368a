using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows.Input;

using Azure.Data.Tables;

using TalmeRix.TableDataEntity;
using TalmeRix.TableDataEntity.Specific;
using TalmeRix.Views;

using Camera.MAUI;



using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;

using DravaRen.Data;
using DravaRen.Helpers;

using Newtonsoft.Json;

using Plugin.BLE.Abstractions.Contracts;

using RestSharp;

namespace TalmeRix;

public partial class TalmeRixKioskPublicModePage : ContentPage
{
    /// <summary>
    /// 答案面板视图模型
    /// </summary>
    public partial class AnswerPanel : ObservableObject
    {
        /// <summary>
        /// 答案2文本属性
        /// </summary>
        public string Answer2Text { get; set; }
        
        /// <summary>
        /// 答案3文本属性
        /// </summary>
        public string Answer3Text { get; set; }
        
        /// <summary>
        /// 导航命令属性
        /// 用于处理答案面板的导航操作
        /// </summary>
        public ICommand NavigateCommand { get; set; }
        
        /// <summary>
        /// 选中项属性
        /// 存储当前选中项的索引，初始值为 -1
        /// </summary>
        public int SelectedItem { get; set; } = -1;
        
        /// <summary>
        /// Answer1（RequestQNCode1）文本颜色属性
        /// 初始值为 Colors.Black
        /// </summary>
        public Color Answer1TextRequestBK { get; set; } = Colors.Black;
        
        /// <summary>
        /// Answer2（RequestQNCode2）文本颜色属性
        /// 初始值为 Colors.Black
        /// </summary>
        public Color Answer2TextRequestBK { get; set; } = Colors.Black;
        
        /// <summary>
        /// Answer3（RequestQNCode3）文本颜色属性
        /// 初始值为 Colors.Black
        /// </summary>
        public Color Answer3TextRequestBK { get; set; } = Colors.Black;
    }

    /// <summary>
    /// 心肺复苏评估记录类
    /// </summary>
    public class CPREvalRecord
    {
        /// <summary>
        /// 数据项属性
        /// 用于存储评估记录的数据项（可能包含附加属性）
        /// </summary>
        public DataItem Data { get; set; }
        
        /// <summary>
        /// CPR视频文件路径属性
        /// 用于存储CPR操作的视频文件路径
        /// </summary>
        public string CPRVideoFile { get; set; }
        
        /// <summary>
        /// AICPR数据项实体属性
        /// 用于存储评估记录的实体对象
        /// </summary>
        public AICPRDataItemEntity Entity { get; set; }
        
        /// <summary>
        /// 总体CPR等级属性
        /// 存储并显示CPR评估的总体等级
        /// </summary>
        public double TotalCPRLevel { get; set; }
    }

    /// <summary>
    /// 评估用户视图模型
    /// 用于显示当前评估用户的信息
    /// </summary>
    public class EvalUserViewModel
    {
        /// <summary>
        /// 唯一标识符属性
        /// 用于唯一标识评估用户
        /// </summary>
        public string Guid { get; set; }
        
        /// <summary>
        /// 姓名显示
        /// 用于显示评估用户的姓名
        /// </summary>
        public string EvalUserNameValue { get; set; }
        
        /// <summary>
        /// 编码值显示
        /// 用于显示评估用户的编码
        /// </summary>
        public string EvalUserCodeValue { get; set; }
        
        /// <summary>
        /// MP 值显示（如果适用）
        /// 用于显示评估用户的 MP 值（如果适用）
        /// </summary>
        public string MPValue { get; set; }
        
        /// <summary>
        /// 0 : 未知性别 ,1 : 男性 ,2 : 女性 ,9 : 性别不明
        /// 性别属性，枚举值定义：
        /// 0=未知性别,1=男性,2=女性,9=性别不明
        /// </summary>
        public int Gender { get; set; }
        
        /// <summary>
        /// 年龄显示
        /// 用于显示评估用户的年龄
        /// </summary>
        public int Age { get; set; }
        // The device and visitor a DeviceMessage links to a panel (InitPage).
        public string DeviceUUID { get; set; }
        public string UserName { get; set; }
        public string UserGuid { get; set; }
        public string UserContact { get; set; }
        
        /// <summary>
        /// 描述信息
        /// 用户描述信息，用于存储其他相关信息
        /// </summary>
        public string UserDescription { get; set; } //用户描述信息
    }

    /// <summary>
    /// CPR评估视图模型
    /// 用于显示CPR评估的具体数值数据
    /// 包含属性变更通知接口
    /// </summary>
    public class CRPEvalResultViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 属性值变更事件
        /// 用于在视图模型属性值发生变化时触发界面更新通知
        /// 属性变更通知事件实现
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// 触发属性变更事件
        /// 用于在视图模型属性值发生变化时触发界面更新通知
        /// 当属性值改变时触发 PropertyChanged 事件
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The null-conditional call makes raising the event a no-op when nothing is bound.
            // CallerMemberName fills propertyName with the calling member's name, so a call from
            // inside a property setter needs no argument.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// CPR评估结果项集合
        /// 用于存储多个CPR评估结果的观察集合
        /// </summary>
        public ObservableCollection<CRPEvalCompleteDataViewModel> CPREvaltems { get; set; }
        
        /// <summary>
        /// MDX内容项命令
        /// 用于处理文档内容项的导航操作
        /// </summary>
        public ICommand MDXContentItemCommand { get; set; }
    }

    /// <summary>
    /// CRP评估完整数据视图模型
    /// 用于显示单个CPR评估的完整数据
    /// 包含属性变更通知接口
    /// </summary>
    public class CRPEvalCompleteDataViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 属性值变更事件
        /// 属性变更通知事件实现
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// 触发属性变更事件
        /// 用于在视图模型属性值发生变化时触发界面更新通知
        /// 当属性值改变时触发 PropertyChanged 事件
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Same pattern as the other view models: no subscribers means no call, and the
            // property name defaults to the caller's member name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// 初始化新的 CRPEvalCompleteDataViewModel 实例
        /// </summary>
        public CRPEvalCompleteDataViewModel() { }

        /// <summary>
        /// 从 DataItem 对象创建视图模型
        /// 用于从评估数据项创建视图模型对象
        /// </summary>
        /// <param name="data">数据项对象，包含CPR评估的各项数据</param>
        public CRPEvalCompleteDataViewModel(DataItem data) 
        {
            // Every parse below runs inside one try. The first failure jumps to the empty catch,
            // so properties set before it keep their parsed values. Every later one keeps its
            // default: 0 for levels and counts, DateTime.MinValue for Date, null for TimeStamp.
            try
            {
                // A null data, a missing key, or a value stored as something other than a string
                // all reach int.Parse as null, which throws ArgumentNullException. Text such as ""
                // or "3.5" throws FormatException. Either one stops all parsing from this line on.
                CPREvalLevel = int.Parse(data?.Properties.Get("CPREvalLevel") as string);
                // For example, if "CPRDeptLevel" is missing, CPREvalLevel keeps its parsed value
                // and every property from here down stays at its default.
                CPRDeptLevel = int.Parse(data?.Properties.Get("CPRDeptLevel") as string);
                // Key strings are looked up exactly as written, including their spelling, so they
                // must match the names the data was stored under.
                CPRDeptSucessCount = int.Parse(data?.Properties.Get("CPRDeptSucessCount") as string);
                
                // The speed pair is read only after the whole depth pair succeeds. A bad depth
                // value leaves both speed values at 0.
                CPRSpeedLevel = int.Parse(data?.Properties.Get("CPRSpeedLevel") as string);
                CPRSpeedSucessCount = int.Parse(data?.Properties.Get("CPRSpeedSucessCount") as string);
                
                // The relax count key is "CPRRelaSucessCount", not "CPRRelaxSucessCount". It has
                // to match the stored name as written.
                CPRRelaxLevel = int.Parse(data?.Properties.Get("CPRRelaxLevel") as string);
                CPRRelaSucessCount = int.Parse(data?.Properties.Get("CPRRelaSucessCount") as string);
                
                // The posture pair is the last of the scores, so a failure in any earlier pair
                // leaves both posture values at 0.
                CPRPostureLevel = int.Parse(data?.Properties.Get("CPRPostureLevel") as string);
                CPRPostureSucessCount = int.Parse(data?.Properties.Get("CPRPostureSucessCount") as string);
                
                // A missing TimeStamp falls back to the current local time instead of failing. A
                // present but unparseable one throws, which leaves Date at DateTime.MinValue and
                // TimeStamp null. DateTime.Parse follows the current culture, so the same text can
                // parse differently on machines with other regional settings.
                Date = (data?.Properties.Get("Timeestamp") ?? data?.Properties.Get("TimeStamp")) == null ? DateTime.Now : DateTime.Parse((data?.Properties.Get("Timeestamp") ?? data?.Properties.Get("TimeStamp")) as string);
                // This line runs only when every parse above succeeded. Date is passed with
                // DateTimeKind.Utc whichever branch above produced it.
                TimeStamp = DateTimeFormat.EasyFormat(Date, DateTimeKind.Utc);
            }
            catch
            { 

            }
        }

        /// <summary>
        /// CPR评估等级属性
        /// 存储并显示CPR评估的总体等级
        /// </summary>
        public int CPREvalLevel { get; set; }
        
        /// <summary>
        /// 压力深度等级属性
        /// </summary>
        public int CPRDeptLevel { get; set; }
        
        /// <summary>
        /// 压力深度成功次数属性
        /// </summary>
        public int CPRDeptSucessCount { get; set; }
        
        /// <summary>
        /// 按压速度等级属性
        /// </summary>
        public int CPRSpeedLevel { get; set; }
        
        /// <summary>
        /// 按压速度成功次数属性
        /// </summary>
        public int CPRSpeedSucessCount { get; set; }
        
        /// <summary>
        /// 撤回速度等级属性
        /// </summary>
        public int CPRRelaxLevel { get; set; }
        
        /// <summary>
        /// 撤回速度成功次数属性
        /// </summary>
        public int CPRRelaSucessCount { get; set; }

        /// <summary>
        /// 按压姿态等级属性
        /// </summary>
        public int CPRPostureLevel { get; set; }
        
        /// <summary>
        /// 按压姿态成功次数属性
        /// </summary>
        public int CPRPostureSucessCount { get; set; }

        /// <summary>
        /// 时间戳属性
        /// </summary>
        public string TimeStamp { get; set; }

        /// <summary>
        /// 日期属性
        /// </summary>
        public DateTime Date { get; set; }
        
        /// <summary>
        /// 照片属性
        /// </summary>
        public string  Photo { get; set; }

        /// <summary>
        /// 性别属性
        /// </summary>
        public string Gender { get; set; }
        
        /// <summary>
        /// 年龄属性
        /// </summary>
        public int Age { get; set; }
    }

    /// <summary>
    /// AXI图书视图模型
    /// 用于显示AXI图书的信息
    /// 包含属性变更通知接口
    /// </summary>
    public class PELTAVIABookViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 属性值变更事件
        /// 用于在视图模型属性值发生变化时触发界面更新通知
        /// 属性变更通知事件实现
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// 触发属性变更事件
        /// 用于在视图模型属性值发生变化时触发界面更新通知
        /// 当属性值改变时触发 PropertyChanged 事件
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The null-conditional invoke skips raising the event when no binding has subscribed.
            // The property name comes from the calling member unless one is passed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// MDX内容项命令
        /// 用于处理文档内容项的导航操作
        /// </summary>
        public ICommand MDXContentItemCommand { get; set; }
        
        /// <summary>
        /// unid属性
        /// 用于唯一标识AXI图书
        /// </summary>
        public string Guid { get; set; }
        
        /// <summary>
        /// AXI图书unid属性
        /// 用于标识AXI图书
        /// </summary>
        public string PELTAVIABookGuid { get; set; }
        
        /// <summary>
        /// 标题文本属性
        /// 用于显示AXI图书的标题
        /// </summary>
        public string TitleText { get; set; }
        
        /// <summary>
        /// MicroCode
        /// </summary>
        public string MicroCode { get; set; }
        
        /// <summary>
        /// TimeStamp属性
        /// </summary>
        public string TimeStamp { get; set; }
        
        /// <summary>
        /// 摘要文本属性
        /// 用于显示AXI图书的摘要
        /// </summary>
        public string AbstractText { get; set; }
        
        /// <summary>
        /// 封面图像路径属性
        /// 用于加载图书封面图像
        /// </summary>
        public ImageSource CoverImage { get; set; }
        
        /// <summary>
        /// 用户图像属性
        /// </summary>
        public ImageSource UserTImage { get; set; }
        
        /// <summary>
        /// 用户属性
        /// 用于显示AXI图书的所有者用户ID
        /// </summary>
        public string User { get; set; }
        
        /// <summary>
        /// MDX文档GUID属性
        /// </summary>
        public string MicroDocumentGuid { get; set; }
        /// <summary>
        /// AXI图书格式属性
        /// </summary>
        public string PELTAVIABookKind { get; set; }

        /// <summary>
        /// MicroQRCode
        /// </summary>
        public string MicroQRCode { get; set; } = "http://www.sample-site.example";
    }

    /// <summary>
    /// MDX文档视图模型
    /// 用于显示MDX文档的信息
    /// 包含属性变更通知接口
    /// </summary> 
    public class MicroDocumentViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 属性值变更事件
        /// 属性变更通知事件实现
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 触发属性变更事件
        /// 用于在视图模型属性值发生变化时触发界面更新通知
        /// 当属性值改变时触发 PropertyChanged 事件
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The null-conditional invoke skips raising the event when no binding has subscribed.
            // The property name comes from the calling member unless one is passed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// ActiveContentItem 属性
        /// 当前MicroDocumentViewModel是否Active
        /// 默认为True，可以操作
        /// </summary>
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Micro文档状态
        /// </summary>
        public string MicroCode { get; set; } = "00000000";

        /// <summary>
        /// Micro文档状态
        /// </summary>
        public string QNCodeH { get; set; } = "0000";

        /// <summary>
        /// Micro文档状态
        /// </summary>
        public string QNCodeL { get; set; } = "0000";

        /// <summary>
        /// 控制二维码是否显示
        /// </summary>
        public bool HasQNCode { get; set; } = true;

        /// <summary>
        /// 初始化新的 MicroDocumentViewModel 实例
        /// </summary>
        public MicroDocumentViewModel() { }
        /// <summary>
        /// guid属性
        /// 用于表示稿件唯一标识，在数据库中使用
        /// </summary>
        public string Guid { get; set; }
        
        /// <summary>
        /// 标题文本属性
        /// 用于显示MDX文档的标题
        /// </summary>
        public string TitleText { get; set; }
        
        /// <summary>
        /// 时间戳属性
        /// 用于显示MDX文档的创建时间
        /// </summary>
        public string TimeStamp { get; set; }
        
        /// <summary>
        /// 摘要文本属性
        /// 用于显示MDX文档的摘要
        /// </summary>
        public string AbstractText { get; set; }
        /// <summary>
        /// 作者信息属性
        /// 用于存储MDX文档的作者信息
        /// </summary>
        public string AuthorInfo { get; set; }
        /// <summary>
        /// 封面图像路径属性
        /// 用于加载稿件封面图像
        /// </summary>
        public ImageSource CoverImage { get; set; }
        
        /// <summary>
        /// 日期属性
        /// </summary>
        public string Date { get; set; }
        
        /// <summary>
        /// 数据大小属性
        /// </summary>
        public string DataSize { get; set; }
        
        /// <summary>
        /// MDX文档GUID属性
        /// </summary>
        public string MicroDocumentGuid { get; set; }
        
        /// <summary>
        /// 用户图像属性
        /// </summary>
        public ImageSource UserTImage { get; set; }
         
        /// <summary>
        /// 标记图像属性
        /// </summary>
        public ImageSource MarkImage { get; set; }
        
        /// <summary>
        /// 协作用户信息属性
        /// </summary>
        public string CollabUserInfo { get; set; }
        
        /// <summary>
        /// 访问级别属性
        /// </summary>
        public string AccessLevel { get; set; }
        
        /// <summary>
        /// 权限属性
        /// </summary>
        public string Permission { get; set; }
        
        /// <summary>
        /// MDX内容项命令
        /// 用于处理文档内容项的导航操作
        /// </summary>
        public ICommand MDXContentItemCommand { get; set; }
    }

    /// <summary>
    /// 时间轴图表面板视图模型类
    /// 用于时间轴图表区的数据绑定
    /// 实现INotifyPropertyChanged接口以支持属性变更通知
    /// </summary>
    public class TimeChartPanel : INotifyPropertyChanged
    {
        /// <summary>
        /// 属性值变更事件
        /// 用于在视图模型属性值发生变化时触发界面更新通知
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 当属性值改变时触发 PropertyChanged 事件。
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The null-conditional invoke skips raising the event when no binding has subscribed.
            // The property name comes from the calling member unless one is passed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 当前CPR评估周期
        /// 用于时间轴图表的内容展示
        /// </summary>
        public int Cycle { get; set; }
        /// <summary>
        /// CPR评估时间轴图表视图
        /// 用于时间轴图表的内容展示
        /// </summary>
        public CPREvalTimelineChartViewPanel Content { get; set; }
    }
}
