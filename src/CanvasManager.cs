/*
 * Opening a canvas disables every listed canvas, clears the list, then adds and enables the new
 * one, so the list then holds only that canvas. CloseCanvas disables and removes the last entry
 * and does nothing on an empty list.
 */
using System.Collections.Generic;
using UnityEngine;

public class CanvasManager : MonoBehaviour
{
    public List<Canvas> equipedCanvass;

    public void OpenCanvas(Canvas c)
    {
        if(equipedCanvass.Count >= 1)
        {
            foreach(Canvas item in equipedCanvass)
            {
                item.enabled = false;
            }
            equipedCanvass.Clear();
        }
        equipedCanvass.Add(c);
        c.enabled = true;
    }

    public void CloseCanvas()
    {
        if (equipedCanvass.Count > 0)
        {
            equipedCanvass[equipedCanvass.Count - 1].enabled = false;
            equipedCanvass.RemoveAt(equipedCanvass.Count -1);
        }
    }
}
