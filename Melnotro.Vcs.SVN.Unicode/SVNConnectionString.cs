/*
 * Holds one Subversion repository connection as separate fields: method, user, password, server,
 * port, file location, subdirectory and working copy. It converts that connection to and from a
 * single encoded connection string through SVNProxy's EncodeRepositoryInfo and
 * DecodeRepositoryInfo. Two property setters do more than store a value: with method "svn" the
 * server setter may resolve a host name to one IPv4 address, and the file location setter passes
 * the path through a lazily chosen SharpSVN proxy. Because those setters read other fields, the
 * order of assignment matters, and the import methods also write some fields directly by
 * reference, bypassing the setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using static DXP.GlobalVars;

namespace Melnotro.Vcs.SVN.Unicode
{
    /// <summary>
    /// The DispId-tagged GetState_/SetState_ pairs mirror the properties for late-bound COM
    /// callers, while the AsURL pair goes through ExportTo_URL and ImportFrom_FullConnectionString
    /// instead of a field.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class SVNConnectionString : DXP.SupportService, DXP.ISVNConnectionString
    {
        #region ISVNConnectionString members
        [DispId(1166)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string GetState_UserName() { return UserName; }
        [DispId(1167)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string GetState_Password() { return Password; }
        [DispId(1168)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string GetState_Method() { return Method; }
        [DispId(1169)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string GetState_NetworkRepository_Server() { return NetworkRepositoryServer; }
        [DispId(1170)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string GetState_NetworkRepository_Port() { return NetworkRepositoryPort; }
        [DispId(1171)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string GetState_FileRepository_Location() { return FileRepositoryLocation; }
        [DispId(1172)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string GetState_SubDirectoryInRepository() { return SubDirectoryInRepository; }
        [DispId(1173)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string GetState_WorkingCopyFullPath() { return WorkingCopyFullPath; }
        /// <summary>
        /// Rebuilt from the current fields on every call, so it follows later changes and never
        /// carries the password.
        /// </summary>
        [DispId(1174)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string GetState_AsURL() { return ExportTo_URL(); }

        [DispId(1175)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void SetState_UserName(string value) { UserName = value; }
        [DispId(1176)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void SetState_Password(string value) { Password = value; }
        [DispId(1177)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void SetState_Method(string value) { Method = value; }
        [DispId(1178)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void SetState_NetworkRepository_Server(string value) { NetworkRepositoryServer = value; }
        [DispId(1179)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void SetState_NetworkRepository_Port(string value) { NetworkRepositoryPort = value; }
        [DispId(1180)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void SetState_FileRepository_Location(string value) { FileRepositoryLocation = value; }
        [DispId(1181)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void SetState_SubDirectoryInRepository(string value) { SubDirectoryInRepository = value; }
        [DispId(1182)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void SetState_WorkingCopyFullPath(string value) { WorkingCopyFullPath = value; }
        /// <summary>
        /// Decoding the whole string replaces method, user name, password and port as well as the
        /// path fields.
        /// </summary>
        [DispId(1183)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void SetState_AsURL(string value) { ImportFrom_FullConnectionString(value); }
        #endregion

        #region Member variables
        private string userName;
        private string password;
        private string method;
        private string networkRepositoryServer;
        private string networkRepositoryPort;
        private string fileRepositoryLocation;
        private string subDirectoryInRepository;
        private string workingCopyFullPath;
        /// <summary>
        /// Cached proxy chosen on the first read of SharpSVNProxy; it stays null until then and
        /// this class never resets it.
        /// </summary>
        private ISharpSVNProxy sharpSVNProxy;
        #endregion

        #region Exposed Properties
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public string Method
        {
            get { return method; }
            set { method = value; }
        }

        public string NetworkRepositoryServer
        {
            get { return networkRepositoryServer; }
            set
            {
                // Only the exact, case-sensitive method "svn" triggers resolution, so Method must
                // be assigned before this property for the check to see the intended value.
                if (!String.IsNullOrEmpty(value) && method == "svn")
                {
                    IPAddress ip;
                    // A literal IP address is kept as typed with no DNS lookup.
                    if (IPAddress.TryParse(value, out ip))
                        networkRepositoryServer = value;
                    else
                    {
                        List<IPAddress> addresses;
                        try
                        {
                            // Only IPv4 results are kept, and any exception from the lookup leaves
                            // the host name stored unchanged.
                            addresses = Dns.GetHostAddresses(value).Where(w => w.AddressFamily == AddressFamily.InterNetwork).ToList();
                        }
                        catch
                        {
                            networkRepositoryServer = value;
                            return;
                        }
                        // A single IPv4 address replaces the name. Zero addresses also reach the
                        // ping branch, where nothing is pinged and the name is kept.
                        if (addresses.Count == 1)
                            networkRepositoryServer = addresses.First().ToString();
                        else
                        {
                            // Pings each address in turn and stores the reachable one with the
                            // lowest round-trip time; replies of 40 ms and 12 ms select the 12 ms
                            // address, and with no successful reply the original host name is
                            // kept.
                            Ping pingSender = new Ping();
                            List<PingReply> listOfResponses = new List<PingReply>();
                            foreach (var address in addresses)
                                listOfResponses.Add(pingSender.Send(address));
                            pingSender.Dispose();
                            {
                                PingReply address = listOfResponses.Where(o => o.Status == IPStatus.Success).OrderBy(o => o.RoundtripTime).FirstOrDefault();
                                if (address == null)
                                    networkRepositoryServer = value;
                                else
                                    networkRepositoryServer = address.Address.ToString();
                                return;
                            }
                        }
                    }
                }
                else
                    networkRepositoryServer = value;
            }
        }

        public string NetworkRepositoryPort
        {
            get { return networkRepositoryPort; }
            set { networkRepositoryPort = value; }
        }

        public string FileRepositoryLocation
        {
            get { return fileRepositoryLocation; }
            set
            {
                // Null or empty input is stored as given, so resetting it never touches
                // SharpSVNProxy. Any other path is normalised by the proxy, which is selected here
                // if not yet cached, using the current WorkingCopyFullPath.
                if (String.IsNullOrEmpty(value))
                    fileRepositoryLocation = value;
                else
                    fileRepositoryLocation = SharpSVNProxy.GetTruePath(value);
            }
        }

        public string SubDirectoryInRepository
        {
            get { return subDirectoryInRepository; }
            set { subDirectoryInRepository = value; }
        }

        public string WorkingCopyFullPath
        {
            get { return workingCopyFullPath; }
            set { workingCopyFullPath = value; }
        }

        public ISharpSVNProxy SharpSVNProxy
        {
            get
            {
                if (sharpSVNProxy == null)
                {
                    // A working copy path that is empty, starts with "DXP:" or is not an existing
                    // directory skips probing and takes SharpSVNProxy19.
                    if (!String.IsNullOrEmpty(workingCopyFullPath) && !workingCopyFullPath.StartsWith("DXP:") && System.IO.Directory.Exists(workingCopyFullPath))
                    {
                        // Probes the working copy with SharpSVNProxy19, then 18, then 17, keeping
                        // the first whose GetInfo succeeds and falling back to 19 when none does;
                        // the choice is cached, so a later WorkingCopyFullPath change does not
                        // probe again.
                        if (SVNProxy.SharpSVNProxy19.GetInfo(workingCopyFullPath, out _, out _, out _, out _, out _))
                            sharpSVNProxy = SVNProxy.SharpSVNProxy19;
                        else if (SVNProxy.SharpSVNProxy18.GetInfo(workingCopyFullPath, out _, out _, out _, out _, out _))
                            sharpSVNProxy = SVNProxy.SharpSVNProxy18;
                        else if (SVNProxy.SharpSVNProxy17.GetInfo(workingCopyFullPath, out _, out _, out _, out _, out _))
                            sharpSVNProxy = SVNProxy.SharpSVNProxy17;
                        else
                            sharpSVNProxy = SVNProxy.SharpSVNProxy19;
                    }
                    else
                        sharpSVNProxy = SVNProxy.SharpSVNProxy19;
                }
                return sharpSVNProxy;
            }
        }
        #endregion

        #region Constructor
        public SVNConnectionString()
            : base()
        {
            // Every field starts as an empty string, not null; with empty input the setters do no
            // DNS lookup and select no proxy.
            this.UserName = String.Empty;
            this.Password = String.Empty;
            this.Method = String.Empty;
            this.NetworkRepositoryServer = String.Empty;
            this.NetworkRepositoryPort = String.Empty;
            this.FileRepositoryLocation = String.Empty;
            this.SubDirectoryInRepository = String.Empty;
            this.WorkingCopyFullPath = String.Empty;
            this.sharpSVNProxy = null;
        }
        #endregion

        #region Exposed Methods
        /// <summary>
        /// Returns an empty string when neither a server nor a file location is set; otherwise it
        /// encodes the address joined with the subdirectory, and includes the password only when
        /// withPassword is true.
        /// </summary>
        public string ExportTo_FullConnectionString(bool withPassword)
        {
            if (HasConnectionInfo())
            {
                String passwordInRepo = String.Empty;
                if (withPassword)
                    passwordInRepo = Password;

                if (SVNUtil.SameText(Method, "file"))
                {

                    // File repositories join the subdirectory with a backslash and leave user,
                    // password and port out of the encoding.
                    String repositoryAddress = SVNUtil.AppendSubDirectory(FileRepositoryLocation, SubDirectoryInRepository, '\\');
                    return SVNProxy.GetInstance(null).EncodeRepositoryInfo(Method, String.Empty, String.Empty, String.Empty, SVNUtil.SlashesToBackSlashes(repositoryAddress));
                }
                else
                {
                    // Network repositories join the subdirectory with a forward slash and carry
                    // the user name, the optional password and the port.
                    String repositoryAddress = SVNUtil.AppendSubDirectory(NetworkRepositoryServer, SubDirectoryInRepository, '/');
                    return SVNProxy.GetInstance(null).EncodeRepositoryInfo(Method, UserName, passwordInRepo, NetworkRepositoryPort, repositoryAddress);
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Unlike ExportTo_FullConnectionString, this builds a result even with no location set and
        /// appends subItemToConnection after the subdirectory. Only svn+ssh keeps the user name,
        /// and no branch passes the password.
        /// </summary>
        public string ExportTo_URL(string subItemToConnection = "")
        {
            string url;
            if (SVNUtil.SameText(Method, "file"))
            {
                var repositoryAddress = SVNUtil.AppendSubDirectory(FileRepositoryLocation, SubDirectoryInRepository, '\\');
                var itemAddress = SVNUtil.AppendSubDirectory(repositoryAddress, subItemToConnection, '\\');
                url = SVNProxy.GetInstance(null).EncodeRepositoryInfo(method, String.Empty, String.Empty, String.Empty, itemAddress);
            }
            else if (SVNUtil.SameText(Method, "svn+ssh"))
            {
                var repositoryAddress = SVNUtil.AppendSubDirectory(NetworkRepositoryServer, SubDirectoryInRepository, '/');
                var itemAddress = SVNUtil.AppendSubDirectory(repositoryAddress, subItemToConnection, '/');
                url = SVNProxy.GetInstance(null).EncodeRepositoryInfo(method, userName, String.Empty, networkRepositoryPort, itemAddress);
            }
            else
            {
                var repositoryAddress = SVNUtil.AppendSubDirectory(NetworkRepositoryServer, SubDirectoryInRepository, '/');
                var itemAddress = SVNUtil.AppendSubDirectory(repositoryAddress, subItemToConnection, '/');
                url = SVNProxy.GetInstance(null).EncodeRepositoryInfo(method, String.Empty, String.Empty, networkRepositoryPort, itemAddress);
            }
            // Rewrites any "svn ssh:" in the encoded text to "svn+ssh:", so the scheme comes back
            // with its plus sign.
            return url.Replace("svn ssh:", "svn+ssh:");
        }

        /// <summary>
        /// Decoding writes method, user name, password and port straight into the fields. The
        /// decoded path is then split into location or server plus subdirectory, depending on the
        /// method.
        /// </summary>
        public void ImportFrom_FullConnectionString(string fullConnectionString, string repositoryRoot = "")
        {
            String fullRepositoryPath = String.Empty;
            SVNProxy.GetInstance(null).DecodeRepositoryInfo(fullConnectionString, ref method, ref userName, ref password, ref networkRepositoryPort, ref fullRepositoryPath);
            if (SVNUtil.SameText(Method, "file"))
            {
                if (!String.IsNullOrEmpty(repositoryRoot))
                {
                    // When a root is supplied it is decoded again, overwriting method, user,
                    // password and port with the root's values and writing the location field
                    // directly, so GetTruePath is not applied to it.
                    SVNProxy.GetInstance(null).DecodeRepositoryInfo(repositoryRoot, ref method, ref userName, ref password, ref networkRepositoryPort, ref fileRepositoryLocation);
                }
                else
                    FileRepositoryLocation = SVNUtil.RemoveSlash(fullRepositoryPath);

                String subDir = String.Empty;
                // The subdirectory is whatever follows the location: path C:\repos\main\proj with
                // location C:\repos\main gives \proj, stored as /proj. A path that does not start
                // with the location leaves the subdirectory empty.
                if (fullRepositoryPath.StartsWith(FileRepositoryLocation))
                    subDir = fullRepositoryPath.Substring(FileRepositoryLocation.Length);
                SubDirectoryInRepository = SVNUtil.BackSlashesToSlashes(subDir);
            }
            else
            {
                fullRepositoryPath = SVNUtil.BackSlashesToSlashes(fullRepositoryPath);

                // Everything before the first slash becomes the server and the rest, slash
                // included, the subdirectory; host/repos/proj gives host and /repos/proj. The
                // server setter may then turn host into an IPv4 address when the method is "svn".
                int slash = fullRepositoryPath.IndexOf('/');
                if (slash >= 0)
                {
                    NetworkRepositoryServer = fullRepositoryPath.Substring(0, slash);
                    SubDirectoryInRepository = fullRepositoryPath.Substring(slash);
                }
                else
                {
                    NetworkRepositoryServer = fullRepositoryPath;
                    SubDirectoryInRepository = String.Empty;
                }
            }
        }

        /// <summary>
        /// Copies through the setters, so Method is set before the server for the "svn" lookup. The
        /// file location is normalised by this object's own proxy, chosen from its current
        /// WorkingCopyFullPath because that field is copied last, and the cached proxy is not
        /// copied.
        /// </summary>
        public void ImportFrom_Copy(SVNConnectionString connectionString)
        {
            UserName = connectionString.UserName;
            Password = connectionString.Password;
            Method = connectionString.Method;
            NetworkRepositoryServer = connectionString.NetworkRepositoryServer;
            NetworkRepositoryPort = connectionString.NetworkRepositoryPort;
            FileRepositoryLocation = connectionString.FileRepositoryLocation;
            SubDirectoryInRepository = connectionString.SubDirectoryInRepository;
            WorkingCopyFullPath = connectionString.WorkingCopyFullPath;
        }

        /// <summary>
        /// Only the password field is updated; the other decoded parts go into throwaway locals.
        /// </summary>
        public void ImportPasswordFrom_FullConnnectionString(string fullConnectionString)
        {
            String dummy1 = String.Empty;
            String dummy2 = String.Empty;
            String dummy3 = String.Empty;
            String dummy4 = String.Empty;
            SVNProxy.GetInstance(null).DecodeRepositoryInfo(fullConnectionString, ref dummy1, ref dummy2, ref password, ref dummy3, ref dummy4);
        }

        /// <summary>
        /// Encodes only the repository root, without user, password or subdirectory; file
        /// repositories also drop the port.
        /// </summary>
        public String GetRepositoryOnlyPath(bool withPassword)
        {
            if (Method.Equals("file", StringComparison.OrdinalIgnoreCase))
                return SVNProxy.GetInstance(null).EncodeRepositoryInfo(Method, string.Empty, string.Empty, string.Empty, FileRepositoryLocation);
            else
                return SVNProxy.GetInstance(null).EncodeRepositoryInfo(Method, string.Empty, string.Empty, NetworkRepositoryPort, NetworkRepositoryServer);
        }

        /// <summary>
        /// True when either a server or a file location is non-empty, whatever the method.
        /// </summary>
        public bool HasConnectionInfo()
        {
            return ((!String.IsNullOrEmpty(NetworkRepositoryServer)) || (!String.IsNullOrEmpty(FileRepositoryLocation)));
        }
        #endregion
    }
}
