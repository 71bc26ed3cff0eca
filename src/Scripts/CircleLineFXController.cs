/*
 * Every frame, applies lineWidth to the attached LineRenderer and spaces its existing points
 * evenly around a circle of the given radius in the XZ plane.
 */
using UnityEngine;
using UniRx;
using UniRx.Triggers;


[RequireComponent(typeof(LineRenderer))]
public class CircleLineFXController : MonoBehaviour
{
    public float radius;
    public float lineWidth = 0.1f;

    // Start is called before the first frame update
    void Start()
    {
        var lineRender = GetComponent<LineRenderer>();

        this.UpdateAsObservable()
            .Subscribe(
                _ =>
                {
                    lineRender.startWidth = lineWidth;
                    lineRender.endWidth = lineWidth;

                    for (int i = 0; i < lineRender.positionCount; i++)
                    {
                        // Dividing by count minus one puts the last point a full turn round, on
                        // top of the first, closing the ring; 5 points give 0, 90, 180, 270 and
                        // 360 degrees.
                        var x = Mathf.Cos(2f * Mathf.PI * i / (lineRender.positionCount - 1)) * radius;
                        var y = Mathf.Sin(2f * Mathf.PI * i / (lineRender.positionCount - 1)) * radius;
                        lineRender.SetPosition(i, new Vector3(x, 0, y));
                    }
                }
            );
    }
}
