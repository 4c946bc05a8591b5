/*
 * Loads the native libzmq.dll matching the process bitness from a 32bit or 64bit subfolder. The
 * base folder is the executing assembly's directory, or two levels above it when the app is not
 * network-deployed.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Deployment.Application;

namespace x10status
{
    public class DllLoad
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern IntPtr LoadLibrary(string libraryname);

        /// <summary>
        /// Ищем файлы библиотек в папках, в подпапках 32bit и 64bit
        /// </summary>
        public static void LoadDll()
        {
            string bitpath = String.Empty;
            string executepath = String.Empty;
            string Fullpath = String.Empty;

            // Any pointer size other than 4 bytes selects the 64-bit library.
            if (IntPtr.Size != 4) bitpath = @"64bit\libzmq.dll";
            else bitpath = @"32bit\libzmq.dll";

            executepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // For example, an assembly in C:\app\bin\Debug gives the base C:\app, and so
            // C:\app\64bit\libzmq.dll.
            if(!ApplicationDeployment.IsNetworkDeployed)
                executepath = Path.GetDirectoryName(Path.GetDirectoryName(executepath));
            
            Fullpath = Path.Combine(executepath, bitpath);

            // The returned handle is discarded.
            LoadLibrary(Fullpath);
        }
    }
}
