/*
 * Turns incoming DataItem property bags into display bands for CPR extension data, grouped by
 * cycle. CPRExtCycleData.AddCycle reads the cycle index and appends a new CPRExtData whenever that
 * index differs from the previous item's. It then forwards the item to the entry at the position
 * equal to the current cycle index. CPRExtData.Add parses string properties and appends one
 * CPRExtDataItem for a chest compression or a recognised respiration step, choosing width, colour,
 * padding and margin by kind. Both collections are ObservableCollections, so bound views are
 * notified of each append.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TalmeRix
{
    // 表示 CPR 扩展数据项的类，实现了 INotifyPropertyChanged 接口以支持数据绑定和 UI 更新通知
    public class CPRExtDataItem : INotifyPropertyChanged
    {
        // 当属性发生变化时触发的事件
        public event PropertyChangedEventHandler PropertyChanged;

        // 触发属性变化通知的方法
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // The null-conditional invoke means raising the event with no subscribers does
            // nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        // CPR 扩展数据的类型（例如：胸部按压或呼吸）
        public CPRExtDataKind CurrentCPRExtDataKind { get; set; }

        // 当前数据项的最小值
        public double Min { get; set; }

        // 当前数据项的最大值，初始为双精度浮点数的最大值
        public double Max { get; set; } = double.MaxValue;

        // 最小深度值
        public double MinDepth { get; set; }

        // 最大深度值，初始为双精度浮点数的最大值
        public double MaxDepth { get; set; } = double.MaxValue;

        // 数据间隔
        public double Inverval { get; set; }

        // 用于显示的字符串
        public string DisplayString { get; set; }

        // 数据带的宽度
        public double Width { get; set; }

        // 数据带的颜色，默认为红色
        public Color BandColor { get; set; } = Colors.Red;

        // 数据带的外边距，默认为 0
        public Thickness CurrentMargin { get; set; } = new Thickness(0);

        // 数据带的内边距，默认为 0
        public Thickness CurrentPadding { get; set; } = new Thickness(0);
    }

    // 表示 CPR 扩展数据集合的类，实现了 INotifyPropertyChanged 接口以支持数据绑定和 UI 更新通知
    public class CPRExtData : INotifyPropertyChanged
    {
        // 当属性发生变化时触发的事件
        public event PropertyChangedEventHandler PropertyChanged;

        // 触发属性变化通知的方法
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        // 构造函数，初始化一个CPRExtDataltems对象
        public CPRExtData()
        {
            // The collection is created here so Add can append to it without a null check.
            CPRExtDataltems = new ObservableCollection<CPRExtDataItem>();
        }

        // 可观察的CPRExtDataItem集合，用于存储扩展数据项
        public ObservableCollection<CPRExtDataItem> CPRExtDataltems { get; set; }

        // 当前数据的索引
        public int Index { get; set; }

        // 添加CPRExtDataItem到集合中的方法
        public void Add(DravaRen.Data.DataItem data)
        {
            string cprExtCycleIndexStr = data.Properties.Get("CPRExtCycleIndex") as string;
            // The stored index is the cycle index plus one: "2" gives 3, and a missing or empty
            // value gives 1. Non-numeric text makes int.Parse throw, which leaves Add before any
            // item is appended.
            Index = 1 + (string.IsNullOrEmpty(cprExtCycleIndexStr) ? 0 : int.Parse(cprExtCycleIndexStr));
            string elapsedTimeStr = data.Properties.Get("ElapsedTime") as string;
            // A property that is absent or not a string becomes null through the "as" cast and
            // falls back to 0; double.Parse reads the text with the current culture.
            double startTime = string.IsNullOrEmpty(elapsedTimeStr) ? 0 : double.Parse(elapsedTimeStr);
            data.Properties.Get("CPRInterval");
            string cprExtDataKindStr = data.Properties.Get("CPRExtDataKind") as string;
            string maxDepthStr = data.Properties.Get("MaxDepth") as string;
            double maxDepth = string.IsNullOrEmpty(maxDepthStr) ? 0.0f : double.Parse(maxDepthStr);
            string minDepthStr = data.Properties.Get("MinDepth") as string;
            double minDepth = string.IsNullOrEmpty(minDepthStr) ? 0.0f : double.Parse(minDepthStr);

            // A fresh generator on each call supplies the random jitter used for chest compression
            // bands.
            Random random = new Random();

            // Only the exact, case-sensitive kinds "ChestCompression" and "Respiration" add an
            // item. Any other kind, including null, adds nothing, although Index has already been
            // updated.
            if (cprExtDataKindStr == "ChestCompression")
            {
                CPRExtDataItem cPRExtData = new CPRExtDataItem();
                // The upper bound of Next is exclusive, so random_1 is 0 to 5. The left padding is
                // therefore 0 to 5 and the width 6 to 11; for example, random_1 = 3 gives padding
                // 3 and width 9.
                var random_1 = random.Next(0, 6);
                cPRExtData.CurrentPadding = new Thickness(random_1, 0, 0, 0);
                cPRExtData.Width = 6 + random_1;
                var random_2 = random.Next(0, 2);
                // The top margin is 0 or 1 and the bottom margin 0 to 9, so successive compression
                // bands vary in height offset.
                var random_3 = random.Next(0, 10);
                cPRExtData.CurrentMargin = new Thickness(0, random_2, 0, random_3);
                cPRExtData.BandColor = Colors.DarkBlue;
                CPRExtDataltems.Add(cPRExtData);
            }
            else if (cprExtDataKindStr == "Respiration")
            {
                string respirationIndexStr = data.Properties.Get("RespirationIndex") as string;
                int respirationIndex = string.IsNullOrEmpty(respirationIndexStr) ? 0 : int.Parse(respirationIndexStr);
                // The respiration step selects a fixed layout. Steps 0 and 2 are orange bands
                // labelled "450ml" (width 62 with padding 22, and width 52 with padding 8). Steps
                // 1 and 3 are green bands of width 38 with no label.
                switch (respirationIndex)
                {
                    case 0:
                        {
                            CPRExtDataItem cPRExtData = new CPRExtDataItem();
                            cPRExtData.CurrentPadding = new Thickness(22, 0, 0, 0);
                            cPRExtData.Width = 62;
                            cPRExtData.BandColor = Colors.Orange;
                            cPRExtData.CurrentMargin = new Thickness(0, 0, 0, 0);
                            cPRExtData.DisplayString = "450ml";
                            CPRExtDataltems.Add(cPRExtData);
                        }
                        break;
                    case 1:
                        {
                            CPRExtDataItem cPRExtData = new CPRExtDataItem();
                            // No padding is set here, so the zero default from CPRExtDataItem
                            // applies.
                            cPRExtData.Width = 38;
                            cPRExtData.BandColor = Colors.Green;
                            cPRExtData.CurrentMargin = new Thickness(0, 0, 0, 0);
                            CPRExtDataltems.Add(cPRExtData);
                        }
                        break;
                    case 2:
                        {
                            CPRExtDataItem cPRExtData = new CPRExtDataItem();
                            cPRExtData.CurrentPadding = new Thickness(8, 0, 0, 0);
                            cPRExtData.Width = 52;
                            cPRExtData.BandColor = Colors.Orange;
                            cPRExtData.CurrentMargin = new Thickness(0, 0, 0, 0);
                            cPRExtData.DisplayString = "450ml";
                            CPRExtDataltems.Add(cPRExtData);
                        }
                        break;
                    case 3:
                        {
                            CPRExtDataItem cPRExtData = new CPRExtDataItem();
                            cPRExtData.Width = 38;
                            cPRExtData.BandColor = Colors.Green;
                            cPRExtData.CurrentMargin = new Thickness(0, 0, 0, 0);
                            CPRExtDataltems.Add(cPRExtData);
                        }
                        break;
                    // Steps outside 0 to 3, such as 4 or -1, add no item.
                    default:
                        break;
                }
            }
        }
    }

    // 表示 CPR 扩展循环数据的类，实现了 INotifyPropertyChanged 接口以支持数据绑定和 UI 更新通知
    public class CPRExtCycleData : INotifyPropertyChanged
    {
        // 当属性发生变化时触发的事件
        public event PropertyChangedEventHandler PropertyChanged;

        // 触发属性变化通知的方法
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // 当前周期的索引，初始为 -1
        public int currentCycleIndex = -1;

        // 构造函数，初始化一个新的 CPRExtCycleData 对象
        public CPRExtCycleData()
        {
            CPRExtCycleDataltems = new ObservableCollection<CPRExtData>();
        }

        // 获取或设置 CPR 扩展循环数据项的可观察集合
        public ObservableCollection<CPRExtData> CPRExtCycleDataltems { get; set; }

        // 添加一个新的循环数据到集合中
        public void AddCycle(DravaRen.Data.DataItem data)
        {
            data.Properties.Get("CycleElapsedTime");
            string cycleIndexStr = data.Properties.Get("CPRExtCycleIndex") as string;
            int cycleIndex = string.IsNullOrEmpty(cycleIndexStr) ? 0 : int.Parse(cycleIndexStr);
            // A new entry is appended only when the index changes from the last item's. Returning
            // to an earlier index after another one appends a further entry rather than reusing
            // the old one.
            if (cycleIndex != currentCycleIndex)
            {
                CPRExtData cPRExtData = new CPRExtData();
                CPRExtCycleDataltems.Add(cPRExtData);
                currentCycleIndex = cycleIndex;
            }
            // Any exception from the lookup or from CPRExtData.Add is caught and ignored, so that
            // item is dropped while an entry appended above remains.
            try
            {
                // The entry is found by position, which matches the appended entry only when cycle
                // indices arrive as 0, 1, 2 in step with the count. For example, a first index of
                // 1 gives a count of 1, so position 1 is out of range and the item is dropped by
                // the catch.
                CPRExtData cPRExtData = CPRExtCycleDataltems[currentCycleIndex];
                if (cPRExtData != null)
                {
                    cPRExtData.Add(data);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
