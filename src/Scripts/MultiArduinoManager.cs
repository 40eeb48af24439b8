/*
 * Polls a set of serial ports, one ArduinoManager each. Awake builds them from the serialized port
 * names, and Update reads them every frame; the static instance gives other scripts the list. Each
 * manager opens its port at 9600 baud on its first read. On any exception it disposes the port, so
 * the next read reopens it.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using UnityEngine;

public class ArduinoManager
{
    public string PortName;
    public string LastSerialMessage = "";
    private SerialPort port;
    private string received = "";

    public ArduinoManager(string portName)
    {
        PortName = portName;
    }

    // Once a frame: the last line received since the frame before, "" when none, "Disconnected" while the port is down
    public void ReadSerial()
    {
        try
        {
            if (port == null)
            {
                port = new SerialPort(PortName, 9600);
                port.Open();
            }
            // An unterminated tail stays in received for the next frame: received "ab" plus
            // incoming "c\nd\ne" splits to abc, d, e; it keeps e and reports d, dropping abc.
            string[] lines = (received + port.ReadExisting()).Split('\n');
            received = lines[lines.Length - 1];
            LastSerialMessage = lines.Length > 1 ? lines[lines.Length - 2].Trim() : "";
        }
        catch (Exception)
        {
            Close();
        }
    }

    public void SendSerialMessage(string message)
    {
        try
        {
            // With no open port the message is dropped, since only ReadSerial opens one.
            port?.WriteLine(message);
        }
        catch (Exception)
        {
            Close();
        }
    }

    private void Close()
    {
        port?.Dispose();
        port = null;
        LastSerialMessage = "Disconnected";
    }
}

public class MultiArduinoManager : MonoBehaviour
{
    public static MultiArduinoManager instance;

    [SerializeField] private List<string> portNames = new List<string>();
    public List<ArduinoManager> ArduinoManagersList = new List<ArduinoManager>();

    void Awake()
    {
        instance = this;
        foreach (string portName in portNames)
        {
            ArduinoManagersList.Add(new ArduinoManager(portName));
        }
        // Reads once during Awake, so the ports are opened before the first frame.
        Update();
    }

    void Update()
    {
        foreach (ArduinoManager arduino in ArduinoManagersList)
        {
            arduino.ReadSerial();
        }
    }
}
