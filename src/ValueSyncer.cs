/*
 * Sends a value to the peer unreliably when it changes, at most once per 0.2 s of unscaled time.
 * Callers set latestValue and call Update regularly.
 */
using UnityEngine;

public class ValueSyncer<T>
{
    public T latestValue;
    T latestSent;
    short msgType;

    float lastTransfer;

    IBufferedClient bufferedClient;

    const float maxPacketsInSec = 5;
    const float maxSecsBetweenPackets = 0.2f;

    public ValueSyncer(short msgType, IBufferedClient client)
    {
        this.msgType = msgType;
        this.bufferedClient = client;
    }

    public void Update()
    {
        if (latestValue == null && latestSent == null)
            return;

        if (latestValue.Equals(latestSent))
            return;


        // lastTransfer starts at 0, so the first change goes out only after 0.2 s have passed
        // since startup.
        float elapsed = Time.unscaledTime - lastTransfer;
        if (elapsed < maxSecsBetweenPackets)
            return;

        latestSent = latestValue;
        lastTransfer = Time.unscaledTime;

        bufferedClient.SendUnreliable(GetMsg(latestSent));
    }

    /// <summary>
    /// Only Vector3 and Quaternion produce a message. For any other type, null is returned.
    /// </summary>
    MessageTyped GetMsg(object value)
    {
        if(value.GetType() == typeof(Vector3))
        {
            return new Vector3Message() { v3 = (Vector3)value, messageType = msgType };
        }
        if (value.GetType() == typeof(Quaternion))
        {
            return new QuaternionMessage() { q = (Quaternion)value, messageType = msgType };
        }

        return null;
    }
}
