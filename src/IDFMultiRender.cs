/*
 * Contract for objects that return several dfRenderData batches in one dfList from one call.
 */
using UnityEngine;

public interface IDFMultiRender
{
    dfList<dfRenderData> RenderMultiple();
}
