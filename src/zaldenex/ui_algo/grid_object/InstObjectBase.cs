using VellaTro.utility;

namespace zaldenex.ui_algo.grid_object
{
    /// <summary>
    /// 实例对象
    /// </summary>
    public abstract class InstObjectBase : VerifyViewModelBase
    {
        /// <summary>
        /// Subclasses set up their own resources here; Dispose is the matching release and is not
        /// tied to IDisposable.
        /// </summary>
        public abstract void Init();
        /// <summary>
        /// 释放资源
        /// </summary>
        public abstract void Dispose();
        /// <summary>
        /// 节点ID
        /// </summary>
        public string NodeID { get; set; }
        /// <summary>
        /// 实例ID
        /// </summary>
        public long InstID { get; set; }
        /// <summary>
        /// 实例类型
        /// </summary>
        public int InstType { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        private int _status;
        /// <summary>
        /// Status goes through Set so bound views update; the other fields raise no change
        /// notification when assigned.
        /// </summary>
        public int Status
        {
            get { return _status;}
            set { Set(ref this._status, value, "Status"); }
        }
        /// <summary>
        /// 创建时间
        /// </summary>
        public int CreateTime { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public int UpdateTime { get; set; }
    }
}
