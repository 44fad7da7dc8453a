/*
 * Detects Peldador bootloader disks of one board type from WMI disk-drive objects and tracks them
 * by USB port. Both handlers parse PNPDeviceID the same way: split it on '&', take the second-last
 * segment and split that on '_'. The last '_' piece is the board code; the first three are serial
 * low, serial high and hardware code; the '&' segment fourth from the end is the port. A connect
 * walks the drive's partitions to their logical disks, adds a descriptor for each drive name to
 * the inherited m_connectedDevices and notifies. A disconnect finds the one descriptor on that
 * port, notifies and removes it, and both handlers work under m_detectorLock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Reflection;

using log4net;

using Peldador.Gen2.Core;
using Peldador.Gen2.Detector.DeviceDescriptors;
using Peldador.Gen2.Detector.Interfaces;
using Peldador.Gen2.Detector.EventArgTypes;

namespace Peldador.Gen2.Detector.Agents
{
   /// <summary>
   /// Subclasses fix the model and board type through the constructor, and the WMI handling is
   /// shared by all of them.
   /// </summary>
   internal abstract class Gen2USBStorageAgent : BaseAgent, IUSBSnifferAgent
   {
      #region Constructors
      /// <summary>
      /// deviceBoardType is compared with the integer parsed from the last '_' piece of each
      /// device's UID segment.
      /// </summary>
      protected Gen2USBStorageAgent(DeviceModelCode deviceModel, int deviceBoardType)
         : base()
      {
         // None is rejected so every log line and descriptor carries a real model.
         if (deviceModel == DeviceModelCode.None)
            throw new ArgumentException("Invalid device model: " + deviceModel.ToDescription(), "deviceModel");

         m_deviceModel = deviceModel;
         m_deviceBoardType = deviceBoardType;
      }
      #endregion // Constructors

      #region Public methods
      public void ProcessConnectedDevice(ManagementBaseObject obj)
      {
         if (obj == null) throw new ArgumentNullException("obj", "ManagementBaseObject cannot be null");

         // Objects whose Model does not contain BOOTLOADER_ID, ignoring case, are skipped without
         // logging.
         if (obj["Model"].ToString().IndexOf(BOOTLOADER_ID, StringComparison.OrdinalIgnoreCase) >= 0)
         {
            // Example: for "A&B&C&X_Y_Z_3&D" the UID segment is "X_Y_Z_3", the board code is "3"
            // and the port is "B". This parsing sits outside the try, so an ID with too few
            // segments throws to the caller.
            String[] pnpParts = obj["PNPDeviceID"].ToString().Split('&');
            String[] uidParts = pnpParts[pnpParts.Length - 2].Split('_');
            String deviceBoardCode = uidParts[uidParts.Length - 1];
            try
            {
               // A non-numeric board code throws FormatException, which the catch below logs; a
               // different board type is ignored.
               if (Convert.ToInt32(deviceBoardCode, CultureInfo.InvariantCulture) == m_deviceBoardType)
               {
                  lock (m_detectorLock)
                  {
                     String usbPortId = pnpParts[pnpParts.Length - 4];
                     String deviceSerialLow = uidParts[0];
                     String deviceSerialHigh = uidParts[1];
                     String hardwareCode = uidParts[2];
                     m_log.Info("Device " + m_deviceModel.ToDescription() + " with serial number " + deviceSerialHigh + " connected to USB port " + usbPortId);

                     // Find the associated drive
                     using (ManagementObjectSearcher drivesLookup = new ManagementObjectSearcher(
                         "root\\CIMV2",
                         "ASSOCIATORS OF {" + String.Format("Win32_DiskDrive.DeviceID='{0}'", obj["DeviceID"]) + "} " +
                         "WHERE AssocClass = Win32_DiskDriveToDiskPartition"))
                     {
                        // One descriptor is built per logical disk on any partition of the drive,
                        // but only the first one for a port is stored and later ones hit the port
                        // warning.
                        foreach (ManagementObject partition in drivesLookup.Get())
                        {
                           // Find logical partition
                           using (ManagementObjectSearcher logicalDisksLookup = new ManagementObjectSearcher(
                               "root\\CIMV2",
                               "ASSOCIATORS OF {" + String.Format("Win32_DiskPartition.DeviceID='{0}'", partition["DeviceID"]) + "} " +
                               "WHERE AssocClass = Win32_LogicalDiskToPartition"))
                           {
                              foreach (ManagementObject resLogicalDisk in logicalDisksLookup.Get())
                              {
                                 String driveName = Convert.ToString(resLogicalDisk["Name"], CultureInfo.InvariantCulture);
                                 Gen2USBStorageDfuDescriptor devDescriptor =
                                     new Gen2USBStorageDfuDescriptor(m_deviceModel, false, deviceSerialHigh, deviceSerialLow, hardwareCode, usbPortId, driveName);

                                 // The port, not the serial, is the key: a second drive reported
                                 // on an occupied port is logged and dropped.
                                 if (m_connectedDevices.Cast<Gen2USBStorageDfuDescriptor>().ToList().FindAll(x => x.USBPortId.Equals(usbPortId, StringComparison.OrdinalIgnoreCase)).Count != 0)
                                 {
                                    m_log.Warn("A device seems already connected to USB port " + usbPortId);
                                 }
                                 else
                                 {
                                    m_connectedDevices.Add(devDescriptor);
                                    // The descriptor is added before listeners are notified, and
                                    // only when its port was free.
                                    NotifyConnectedDevice(devDescriptor);
                                 }
                              } // end logical disk parsing
                           }
                        } // end drive parsing
                     }
                  } // end lock
               } // end boardType check
            }
            catch (Exception ex)
            {
               // Errors from the WMI queries and from notification also land here and are logged,
               // not rethrown.
               m_log.Error("Exception while scanning for " + m_deviceModel.ToDescription() + ":", ex);
            }
         }
      }

      public void ProcessDisconnectedDevice(ManagementBaseObject obj)
      {
         if (obj == null) throw new ArgumentNullException("obj", "ManagementBaseObject cannot be null");

         if ((obj["Model"].ToString()).IndexOf(BOOTLOADER_ID, StringComparison.OrdinalIgnoreCase) >= 0)
         {
            String[] pnpParts = obj["PNPDeviceID"].ToString().Split('&');
            String[] uidParts = pnpParts[pnpParts.Length - 2].Split('_');
            String deviceBoardCode = uidParts[uidParts.Length - 1];
            try
            {
               if (Convert.ToInt32(deviceBoardCode, CultureInfo.InvariantCulture) == m_deviceBoardType)
               {
                  lock (m_detectorLock)
                  {
                     String usbPortId = pnpParts[pnpParts.Length - 4];
                     String deviceSerialHigh = uidParts[1];
                     m_log.Info("Device " + m_deviceModel.ToDescription() + " with serial number " + deviceSerialHigh + " disconnected from USB port " + usbPortId);

                     List<Gen2USBStorageDfuDescriptor> dupKey = m_connectedDevices.Cast<Gen2USBStorageDfuDescriptor>().ToList().FindAll(x => x.USBPortId.Equals(usbPortId, StringComparison.OrdinalIgnoreCase));

                     // Zero or several matches throw, and the catch below logs it, leaving the
                     // list unchanged.
                     if (dupKey.Count != 1)
                     {
                        throw new InvalidOperationException(String.Format("Consistency error: found {0} devices connected to USB port {1}", dupKey.Count, usbPortId));
                     }
                     else
                     {
                        // Notification comes before removal, so the descriptor is still in
                        // m_connectedDevices during the notify call.
                        NotifyDisconnectedDevice(dupKey[0]);
                        m_connectedDevices.Remove(dupKey[0]);
                     }
                  }
               }
            }
            catch (Exception ex)
            {
               m_log.Error("Exception while scanning for " + m_deviceModel.ToDescription() + ":", ex);
            }
         }
      }
      #endregion // Public methods

      #region Fields and Names
      /// <summary>
      /// Static, so all subclasses share one logger named for this base type.
      /// </summary>
      private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      private DeviceModelCode m_deviceModel;
      private int m_deviceBoardType;
      private const String BOOTLOADER_ID = "PELDADOR BOOTLOADER USB Device";
      #endregion // Fields and Names
   }
}
