/*
 * Lists the serial ports the user can choose from, on a background thread. Standard ports are
 * named C. plus the port name. When the FTDI library loads, each FTDI device is added as S. plus
 * its serial number, replacing the C. entry of the COM port it maps to. ReloadComPortsAsync stores
 * the result as the cached ComPorts array, and each search also sets the two availability flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using IECTerminal18.Interfaces;
using IECTerminal18.Properties;
using Ralvenor.Std.Drivers.FTDI;
using IECTerminal18.Models;

namespace IECTerminal18
{
    [Export(typeof(ISysCapability))]
    public class SysCapability : ISysCapability
    {
       public bool IsFTDIAvailable { get; protected set; }

       public bool IsCOMAvailable { get; protected set; }

       public SysCapability()
       {

       }

       /// <summary>
       /// Cache behind ComPorts; null until ReloadComPortsAsync fills it.
       /// </summary>
       private SerialItem[] _ComPorts = null;

       public SerialItem[] ReloadComPorts()
       {
          this._ComPorts = null;
          return this.ComPorts;
       }

       //
       // Cached values, must be updated with ReloadComPortsAsync()
       //
       public SerialItem[] ComPorts
       {
          get
          {
             return this._ComPorts;
          }
       }

       public async Task<SerialItem[]> ReloadComPortsAsync()
       {
          this._ComPorts = await SearchPortsAsync();
          return this._ComPorts;
       }

       public Task<SerialItem[]> SearchPortsAsync()
       {
          // The scan runs on the thread pool, so the availability flags are written from that
          // thread.
          return Task.Run(() =>
          {
             List<SerialItem> ports = new List<SerialItem>();

             foreach (string s in SerialPort.GetPortNames())
             {
                // SerialNumber keeps the text after the first three characters, so COM12 gives 12;
                // it is matched against the FTDI COM number later.
                ports.Add(
                    new SerialItem()
                    {
                       PortName = "C." + s,
                       Description = "Standard ComPort",
                       SerialNumber = s.Substring(3)
                    }
                );
             }

             // Counted before FTDI mapping, so ports later replaced by S. entries still count: a
             // lone FTDI-backed COM3 leaves one S. entry and sets both flags.
             int ComCntr = ports.Count;
             int FTDICntr = 0;
             if (DriverFTDIWrapper.TryLoadLibrary() == true)
             {
                // get device list for later use => gui
                DriverFTDIWrapper.ReloadDeviceInfoList();

                // Let's check if the founded SerialPorts are built on USB devices
                foreach(DriverFTDIWrapper.FTDeviceInfoListItem deviceInfo in DriverFTDIWrapper.DeviceInfoList)
                {
                   IntPtr handle = IntPtr.Zero;
                   int comId = 0;
                   try
                   {
                      // open by serial number
                      handle = DriverFTDIWrapper.OpenEx(1u, deviceInfo.SerialNumber);
                      comId = DriverFTDIWrapper.GetComPortNumber(handle);
                      deviceInfo.ID = (uint)comId;
                      // A positive number means the device is COM comId. Its C. entry, found by
                      // the number kept in SerialNumber, is removed and an S. entry is added
                      // instead. If no C. entry matches, Remove gets null and removes nothing.
                      if (comId > 0)
                      {
                         //
                         // Add port also under "S." (maybe there are also ComPorts available but they are not working properly => let the user make the choice!)
                         //
                         ports.Remove(ports.Where(c => c.SerialNumber == comId.ToString()).FirstOrDefault());
                         ports.Add(
                             new SerialItem()
                             {
                                PortName = string.Format("S.{0}", deviceInfo.SerialNumber),
                                Description = deviceInfo.Description,
                                SerialNumber = comId.ToString()
                             }
                         );
                      }
                      else
                      {
                         // A device without a COM number is still listed under S., with an empty
                         // SerialNumber.
                         ports.Add(
                             new SerialItem()
                             {
                                PortName = string.Format("S.{0}", deviceInfo.SerialNumber),
                                Description = deviceInfo.Description,
                                SerialNumber = string.Empty
                             }
                         );
                      }
                   }
                   catch
                   {
                      // A device that fails to open or to report its number is left out, and the
                      // loop goes on with the next one.
                      comId = 0;
                   }
                   finally
                   {
                      // The handle is closed only if OpenEx returned one, even when an exception
                      // was thrown after opening.
                      if (handle != IntPtr.Zero)
                      {
                         DriverFTDIWrapper.Close(handle);
                      }
                   }
                }
                // Each mapped device removes one C. entry and adds one S. entry, so the S. entries
                // are counted rather than the growth of the list.
                FTDICntr = ports.Count(p => p.PortName.StartsWith("S."));
             }
             this.IsCOMAvailable = (ComCntr > 0);
             this.IsFTDIAvailable = (FTDICntr > 0);
             return ports.ToArray();
          });
       }
    }
}
