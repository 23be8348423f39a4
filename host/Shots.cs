using UnityEngine;

/// <summary>
/// Where a shot's press, drag and release land on the screen, so that the game's own Aiming turns
/// them into the hit: the press is ahead of the cue ball in the shot's direction and the drag pulls
/// back by the strength's share of Aiming's longest drag.
/// </summary>
public static class Shots
{
    public static bool Drag(float angle, float strength, out Vector2 from, out Vector2 to)
    {
        from = to = Vector2.zero;
        Aiming aiming = Aiming.GetMyAiming();
        GameObject cue = GameObject.FindGameObjectWithTag("CueBall");
        if (aiming == null || cue == null || Camera.main == null)
        {
            System.Console.WriteLine("No table to shoot on");
            return false;
        }
        Vector3 cuePosition = cue.GetComponentInParent<BallLink>().graphics.transform.position;
        var direction = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));
        Vector2 press = (Vector2)cuePosition + direction;
        Vector2 release = press - direction * Mathf.Clamp01(strength) * aiming.maxDragDistance / aiming.sensitivity;
        from = Camera.main.WorldToScreenPoint(press);
        to = Camera.main.WorldToScreenPoint(release);
        return true;
    }

    /// <summary>
    /// The pointer going down on the table area hands input to aiming, as the UI's event would.
    /// </summary>
    public static void PointerDown()
    {
        AimingTouchActivator table = Object.FindObjectOfType<AimingTouchActivator>();
        if (table != null)
            table.OnPointerDown();
    }
}
