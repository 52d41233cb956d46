/*
 * Locks and unlocks a machine's removable storage through registry policy and device ejection.
 * CloseControlUsb hides drive letters A through Y for the current user, sets the USB storage
 * service to disabled in the local machine hive, ejects mounted USB volumes, then kills every
 * explorer process. RestoreControlUsb undoes this: it deletes the drive-hiding values, removes a
 * Z: substitution, sets the USB storage service back to demand start, and deletes the
 * registry-tool, task-manager and Run policy values. Most steps catch and discard their own
 * exceptions.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.Win32;
using DeviceControl.Library;
using System.Windows.Forms;

namespace Unlock
{
    class SystemUtil
    {
        private static List<int> _DisabledDevice = new List<int>();

        /// <summary>
        /// 禁用设备功能
        /// 禁用读卡器、屏蔽盘符、禁止注册表更改
        /// </summary>
        public static void CloseControlUsb()
        {
            // HideVolumes discards its own errors, but an exception from DisableDevice lands here
            // and is printed. Explorer is still killed because the kill sits outside the try.
            try
            {

                HideVolumes();
                ForbidRegedit();
                DisableDevice();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }

            // Ending the shell means a new explorer reads the changed Explorer policy values.
            // Whether Windows restarts it on its own follows the Winlogon AutoRestartShell value,
            // which SetExplorAutoRestartValue writes.
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("explorer");
            foreach (System.Diagnostics.Process p in processes)
                p.Kill();
        }

        /// <summary> 
        /// 禁用磁盘，并弹出磁盘
        /// </summary> 
        public static void DisableDevice()
        {
            RegistryKey l_rkey = Registry.LocalMachine;

            // OpenSubKey returns null when the service key is absent. In that case the start type
            // is left alone and ejection still runs.
            RegistryKey software = l_rkey.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\USBSTOR", true);
            if (software != null)
            {

                // Start 4 marks the service disabled, so the storage driver is not started for USB
                // disks.
                object value = 4;
                software.SetValue("Start", value, RegistryValueKind.DWord);
                software.Close();

            }
            VolumeDeviceClass deviceClass = new VolumeDeviceClass();
            foreach (Device device in deviceClass.Devices)
            {
                if (!device.IsUsb)
                {
                    continue;
                }

                device.Eject(true);
            }

        }

        /// <summary> 
        /// 启用磁盘
        /// </summary> 
        static void EnableDevice()
        {
            try
            {
                #region 恢复USB启动

                // Any failure, including missing write rights to the local machine hive, is
                // discarded so RestoreControlUsb carries on.
                RegistryKey l_rkey = Registry.LocalMachine;
                RegistryKey software = l_rkey.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\USBSTOR", true);
                if (software != null)
                {

                    // Start 3 is demand start, which lets the driver load when a USB disk is
                    // attached.
                    object value = 3;
                    software.SetValue("Start", value, RegistryValueKind.DWord);
                    software.Close();

                }
                #endregion
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 开启封包过滤
        /// </summary>
        public static bool StartPacketFilter()
        {

            return true;
        }

        /// <summary>
        /// 停止封包过滤
        /// </summary>
        public static bool StopPacketFilter()
        {

            return true;
        }

        /// <summary> 
        /// 隐藏所有磁盘
        /// </summary> 
        static void HideVolumes()
        {
            try
            {
                // Worked value: FindCurRootDiskPow gives 2^25 = 0x2000000, so 0x3FFFFFF -
                // 0x2000000 = 0x1FFFFFF. That sets bits 0 to 24, hiding and blocking drives A
                // through Y while Z stays reachable.
                object value = 0x3FFFFFF - FindCurRootDiskPow();
                RegistryKey Current_user = Registry.CurrentUser;
                // CreateSubKey opens the policy key or creates it if it is missing, so software is
                // not null here.
                RegistryKey software = Current_user.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer");
                software.SetValue("NoViewOnDrive", value, RegistryValueKind.DWord);
                software.SetValue("NoDrives", value, RegistryValueKind.DWord);
                software.Close();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary> 
        /// 显示隐藏的磁盘
        /// </summary> 
        public static void ShowVolumes()
        {
            try
            {
                RegistryKey Current_user = Registry.CurrentUser;
                RegistryKey software = Current_user.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer");
                // A value already missing is passed over; the catch still closes the key.
                try
                {
                    software.DeleteValue("NoDrives", false);
                    software.DeleteValue("NoViewOnDrive", false);
                    software.Close();
                }
                catch
                {
                    software.Close();
                }
                #region Z://命令
                // Removes a substituted Z: drive. The exit code of subst is not checked, and
                // WaitForExit holds the caller until subst ends.
                Process p = new Process();
                p.StartInfo.FileName = @"subst.exe";
                p.StartInfo.Arguments = @"Z: /D";
                p.StartInfo.UseShellExecute = false;//不使用操作系统外壳程序启动
                p.StartInfo.CreateNoWindow = true;//不显示窗口界面且将CreateNoWindow属性设为true
                p.Start();
                p.WaitForExit();

                #endregion
            }
            catch (Exception ex)//捕获异常
            {
            }

        }

        /// <summary> 
        /// 禁用CMD
        /// </summary> 
        static void DisableCMD()
        {
        }

        /// <summary> 
        /// 启用CMD
        /// </summary> 
        [Obsolete]
        static void EnabledCMD()
        {
        }

        private static void ForbidRegedit()
        {
        }

        /// <summary> 
        /// 恢复控制USB
        /// </summary> 
        public static void RestoreControlUsb()
        {
            ShowVolumes();//显示磁盘

            EnableDevice();//启用磁盘

            EnabledCMD();//启用CMD

            // Each restore block has its own try, so a missing key in one block does not stop the
            // next. OpenSubKey returns null for a missing key, and the dereference that follows
            // throws.
            try
            {
                #region 恢复注册表权限
                RegistryKey current_user = Registry.CurrentUser;
                RegistryKey policyManager = current_user.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\system", true);//设置注册表项
                // A value already absent is passed over, so the other is still removed.
                policyManager.DeleteValue("DisableRegistryTools", false);
                policyManager.DeleteValue("DisableTaskMgr", false);
                policyManager.Close();
                #endregion
            }
            catch (Exception ex)
            {

            }

            try
            {
                RegistryKey current_user = Registry.CurrentUser;
                RegistryKey software = current_user.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer", true);
                software.DeleteValue("NoRun", false);
                software.Close();
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Unlike the other writers, this method lets failures such as missing rights or a missing
        /// key reach the caller. pValue must be convertible to a DWORD.
        /// </summary>
        public static void SetExplorAutoRestartValue(object pValue)
        {
            RegistryKey rkey = Registry.LocalMachine;
            RegistryKey software = rkey.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon", true);//设置注册表项
            software.SetValue("AutoRestartShell", pValue, RegistryValueKind.DWord);
            software.Close();
        }

        /// <summary> 
        /// 查找当前机器用的那个硬盘，由26个盘符字母计算出2的多少次方
        /// </summary> 
        static int FindCurRootDiskPow()
        {
            // The drive letter is fixed rather than looked up, so the result is always 2^25.
            string s_volumeName = "Z";

            // 'Z' is code 90, and subtracting 65 ('A') gives bit index 25.
            int i_pow = s_volumeName[0] - 65;

            int result = Convert.ToInt32(Math.Pow(2, i_pow));

            return result;
        }

    }

}
