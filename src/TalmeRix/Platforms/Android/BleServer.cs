/*
 * Declares Android Bluetooth LE callback types. One is an event-argument bag for GATT events.
 * Another is an advertising callback that only logs whether advertising started. The last is a
 * GATT client callback that logs events, asks for a larger MTU on connection and turns on
 * notifications again whenever a characteristic changes.
 */
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.OS;
using TalmeRix;
using TalmeRix.Platforms.Android;
using Microsoft.Maui.Controls;
using Plugin.BLE.Abstractions;
using System;
using System.IO;
using Application = Android.App.Application;
using Stream = System.IO.Stream;

namespace TalmeRix.Platforms.Android;


/// <summary>
/// Plain property bag with no validation; each property matches a parameter of an Android GATT
/// callback, such as the request id, offset and value of a read or write.
/// </summary>
public class BleEventArgs : EventArgs
{
    public BluetoothDevice Device { get; set; }
    public GattStatus GattStatus { get; set; }
    public BluetoothGattCharacteristic Characteristic { get; set; }
    public BluetoothGattDescriptor GattDescriptor { get; set; }
    public byte[] Value { get; set; }
    public int RequestId { get; set; }
    public int Offset { get; set; }
    public ProfileState Status { get; set; }
    public bool ResponseNeeded { get; set; }
    public bool Execute { get; set; }
}

public class BleAdvertiseCallback : AdvertiseCallback
{
    public override void OnStartFailure(AdvertiseFailure errorCode)
    {
        Console.WriteLine("Adevertise start failure {0}", errorCode);
        base.OnStartFailure(errorCode);
    }

    public override void OnStartSuccess(AdvertiseSettings settingsInEffect)
    {
        Console.WriteLine("Adevertise start success {0}", settingsInEffect.Mode);
        base.OnStartSuccess(settingsInEffect);
    }
}

public class BleGattCallback : BluetoothGattCallback
{
    /// <summary>
    /// Android 13 (API 33) added the overload that passes the value directly. Both overloads log
    /// the UUID and call SetCharacteristicNotification again, which changes only local notification
    /// state on this client.
    /// </summary>
    public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
    {
        base.OnCharacteristicChanged(gatt, characteristic);
        Console.WriteLine("OnCharacteristicChanged request from {0}", characteristic.Uuid.ToString());
        gatt.SetCharacteristicNotification(characteristic, true);
    }

    public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, byte[] value)
    {
        base.OnCharacteristicChanged(gatt, characteristic, value);
        Console.WriteLine("OnCharacteristicChanged request from {0}", characteristic.Uuid.ToString());
        gatt.SetCharacteristicNotification(characteristic, true);
    }

    public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
    {
        Console.WriteLine("BleGattCallback OnConnectionStateChange request from {0}", newState);

        if (newState == ProfileState.Connected)
        {
            // RequestMtu only starts the exchange; the size agreed with the peer may be smaller
            // and is reported later through the MTU-changed callback.
            gatt.RequestMtu(512); // Request max MTU
        }

        base.OnConnectionStateChange(gatt, status, newState);
    }

    public override void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
    {
        base.OnDescriptorRead(gatt, descriptor, status);
        Console.WriteLine("OnDescriptorRead request from {0}", status);
    }

    public override void OnServiceChanged(BluetoothGatt gatt)
    {
        base.OnServiceChanged(gatt);
        Console.WriteLine("OnServiceChanged request from {0}", gatt.ToString());
    }

    public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
    {
        base.OnServicesDiscovered(gatt, status);
        Console.WriteLine("OnServicesDiscovered request from {0}", gatt.ToString());
    }
}
