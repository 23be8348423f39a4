/*
 * Writes analytics events to the Unity log; the enum overloads pass the member's name on to the
 * string overload.
 */
using UnityEngine;

/// <summary>
/// Analytics events, written to the log with their parameter.
/// </summary>
public static class AnalyticsPool
{
    public static void Event(AnalyticsEvents analyticsEvent)
    {
        Event(analyticsEvent.ToString());
    }

    public static void Event(AnalyticsEvents analyticsEvent, string paramName, object paramValue)
    {
        Event(analyticsEvent.ToString(), paramName, paramValue);
    }

    public static void Event(string eventName, string paramName = null, object paramValue = null)
    {
        // With no name the line has no parameter; a null value with a name still prints as
        // "name=".
        string parameter = paramName == null ? string.Empty : " " + paramName + "=" + paramValue;
        Debug.Log("Analytics event: " + eventName + parameter);
    }
}
