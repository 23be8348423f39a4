/*
 * Caches the RectTransform's world-space rectangle at Start and offers random points inside it,
 * clamping, and conversion between world coordinates and normalized table space, where 0 to 1
 * spans the table. Every method reads the cached rectangle, so they rely on Start having run. Only
 * x and y are changed; z is left as is.
 */
using UnityEngine;

public class TableArea : MonoBehaviour {
    Rect tableArea;

    void Start () {
        Vector3[] worldCorners = new Vector3[4];
        for (int c = 0; c < worldCorners.Length; ++c) {
            worldCorners[c] = new Vector3();
        }

        RectTransform rt = GetComponent<RectTransform>();
        rt.GetWorldCorners(worldCorners);

        // Unity returns corners as bottom-left, top-left, top-right, bottom-right, so index 0
        // gives the origin, 2 the right edge and 1 the top edge.
        float left = worldCorners[0].x;
        float down = worldCorners[0].y;

        float width = worldCorners[2].x - worldCorners[0].x;
        float height = worldCorners[1].y - worldCorners[0].y;

        tableArea = new Rect(left, down, width, height);
    }

    public void GetRandomPositionFromTable(ref Vector2 result) {
        float x = Random.Range(tableArea.xMin, tableArea.xMin + tableArea.width);
        float y = Random.Range(tableArea.yMin, tableArea.yMin + tableArea.height);
        result.Set(x, y);
    }

    public void GetRandomPositionFromTable(float margin, ref Vector2 result) {
        // The margin trims each side; width 10 with margin 1 keeps x between xMin+1 and xMin+9.
        float x = Random.Range(tableArea.xMin + margin, tableArea.xMin + tableArea.width - margin);
        float y = Random.Range(tableArea.yMin + margin, tableArea.yMin + tableArea.height - margin);
        result.Set(x, y);
    }

    public void ClampInsideTable(ref Vector3 pos, float margin) {
        // If the margin exceeds half the size, both checks on an axis fire and the later one wins,
        // leaving pos at the max edge minus the margin.
        if (pos.x - margin < tableArea.xMin) {
            pos.x = tableArea.xMin + margin;
        }
        if (pos.x + margin > tableArea.xMax) {
            pos.x = tableArea.xMax - margin;
        }
        if (pos.y - margin < tableArea.yMin) {
            pos.y = tableArea.yMin + margin;
        }
        if (pos.y + margin > tableArea.yMax) {
            pos.y = tableArea.yMax - margin;
        }
    }

    public float GetHalfWidth() {
        return tableArea.width / 2f;
    }

    public float GetHalfHeight() {
        return tableArea.height / 2f;
    }

    public void ToTableSpace(ref Vector3 v) {
        // Normalizes to 0..1; with xMin -5 and width 10, x 0 becomes 0.5.
        v.x = (v.x - tableArea.xMin) / tableArea.width;
        v.y = (v.y - tableArea.yMin) / tableArea.height;
    }

    public void ToTableSpace(ref Vector2 v) {
        v.x = (v.x - tableArea.xMin) / tableArea.width;
        v.y = (v.y - tableArea.yMin) / tableArea.height;
    }

    public void ToWorld(ref Vector3 v) {
        // Inverse of ToTableSpace: 0.5 with xMin -5 and width 10 returns 0.
        v.x = tableArea.xMin + v.x * (tableArea.width);
        v.y = tableArea.yMin + v.y * (tableArea.height);
    }

    public void ToWorld(ref Vector2 v) {
        v.x = tableArea.xMin + v.x * (tableArea.width);
        v.y = tableArea.yMin + v.y * (tableArea.height);
    }
}
