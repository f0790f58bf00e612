/*
 * Defines the types used to drive Subversion from a COM host. LogItem is a plain record for one
 * history entry. ISharpSVNProxy is an IUnknown-based interface covering add, checkout, update,
 * commit, revert, lock, delete, status, info, log, directory and repository operations. Most
 * members return a bool for success and pass back a message through an out reply string, and
 * multi-file operations take an IVcsFileNames set instead of a path. Because the interface is
 * IUnknown-only and fixed by its Guid, callers bind through the vtable, so reordering or inserting
 * members breaks clients built against it.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using DXP;


namespace Melnotro.Vcs.SVN.Unicode
{
    /// <summary>
    /// Holds one entry of a GetLog result: the revision number, the committing author, the log
    /// message and the commit time.
    /// </summary>
    public class LogItem
    {
        /// <summary>
        /// Copies the four values straight into the settable properties without any checks, so a
        /// null author or message is stored as given.
        /// </summary>
        public LogItem(long revision, string author, string logMessage, DateTime time)
        {
            this.Revision = revision;
            this.Author = author;
            this.LogMessage = logMessage;
            this.Time = time;
        }

        public long Revision { get; set; }
        public string Author { get; set; }
        public string LogMessage { get; set; }
        public DateTime Time { get; set; }
    }

    #region ISharpSVNProxy
    /// <summary>
    /// 提供SVN的操作
    /// </summary>
    [Guid("DA83A7C9-F2E6-4637-9725-9417D9EB3E25")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISharpSVNProxy
    {
        /// <summary>
        /// 将指定的文件或者文件夹加入到SVN中
        /// </summary>
        /// <param name="path">文件或者文件夹名称</param>
        /// <param name="forceAdd">未加入版本控制的文件是否强制添加</param>
        /// <param name="recursive">强制添加的文件夹是否递归压入</param>
        /// <param name="reply">添加结果</param>
        /// <returns>若是成功，返回true；否则，返回false</returns>
        bool Add(string path, bool forceAdd, bool recursive, out string reply);

        /// <summary>
        /// 将指定的repository的文件checkout到本地
        /// </summary>
        /// <param name="svnPath">要被checkout的路径</param>
        /// <param name="checkoutTo">checkout的目标路径</param>
        /// <param name="showDialog">是否显示一个进度条</param>
        /// <param name="reply">更新结果</param>
        /// <returns>若是checkout成功，返回true；否则false</returns>
        bool Checkout(string svnPath, string checkoutTo, bool showDialog, out string reply);

        /// <summary>
        /// 更新本地文件
        /// </summary>
        /// <param name="fileNames">路径列表</param>
        /// <param name="reply">更新结果</param>
        /// <returns>若是成功，返回true，否则返回false</returns>
        bool Update(IVcsFileNames fileNames, out string reply);

        /// <summary>
        /// 更新本地文件
        /// </summary>
        /// <param name="path">可以为文件路径和文件夹路径</param>
        /// <param name="reply">更新结果</param>
        /// <returns>若是成功，返回true；否则返回false</returns>
        bool Update(string path, out string reply);

        /// <summary>
        /// 提交文件
        /// </summary>
        bool Commit(IVcsFileNames fileNames, string comment, string username, string password, out string reply);

        /// <summary>
        /// 文件恢复
        /// </summary>
        bool Revert(IVcsFileNames fileNames, out string reply);


        /// <summary>
        /// lock文件
        /// </summary>
        int Lock(IVcsFileNames fileNames, string comment, bool forceLock, out string reply);


        /// <summary>
        /// unlock文件
        /// </summary>
        bool Unlock(IVcsFileNames fileNames, bool forceUnlock, out string reply);


        /// <summary>
        /// 删除文件
        /// </summary>
        bool Delete(IVcsFileNames fileNames, out string reply);

        /// <summary>
        /// Acts on a single file name rather than an IVcsFileNames set, and reports the outcome as
        /// a bool plus reply text, like the set-based members.
        /// </summary>
        bool Resolve(string fileName, out string reply);

        /// <summary>
        ///  导出指定修改版本的文件
        /// </summary>
        bool ExtractRevision(string svnPath, int revision, string extractTo);

        /// <summary>
        /// 获取文件状态
        /// </summary>
        TVCSStatusSet GetStatus(string fileName);

        /// <summary>
        /// Returns the same status type as GetStatus, but also takes the calling background thread
        /// and the owning project alongside the file name.
        /// </summary>
        TVCSStatusSet GetStatusWithPrefetch(IVcsBackgroundThread thread, IVcsProject vcsProject, string fileName);

        bool IsInRepository(string path);

        /// <summary>
        /// Unlike GetFileList, this takes a recursion flag and also returns a reply message along
        /// with the name set.
        /// </summary>
        IVcsFileNames GetList(string uri, bool recursive, out string reply);

        IVcsFileNames GetFileList(string uri);

        /// <summary>
        /// Returns five strings through out parameters, so the revision comes back as text rather
        /// than as the numeric type LogItem uses.
        /// </summary>
        bool GetInfo(string fileName, out string uri, out string repositoryRoot, out string repositoryGuid, out string revision, out string reply);

        bool GetUri(string path, out string strUri);

        /// <summary>
        /// 创建文件夹
        /// </summary>
        bool CreateDirectory(string path, string comment, out string reply);

        /// <summary>
        /// 删除文件夹
        /// </summary>
        bool RemoveDirectory(string path, string comment, out string reply);

        bool CreateRepository(string repositoryPath, out string reply);

        string Version();

        /// <summary>
        /// Takes a Uri rather than a path string, and fills a collection with one LogItem per
        /// entry.
        /// </summary>
        bool GetLog(Uri target, out Collection<LogItem> logItems, out string reply);

        /// <summary>
        /// 获取文件状态
        /// </summary>
        string[] GetStatusString(string fileName);

        /// <summary>
        /// Takes the username and password explicitly, as Commit does.
        /// </summary>
        bool CheckRepository(string username, string password, string uri, out string reply);

        bool Move(string sourcePath, string toPath, out string reply);

        bool CleanUp(string path, out string reply);

        bool Export(string fileName, string directory, out string reply);

        string  GetTruePath(string path);
    }

    #endregion ISharpSVNProxy
}
