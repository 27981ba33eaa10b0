/*
 * Static utilities used across the game: loose conversions of boxed numbers, LeanTween opacity
 * fades and light rotation on dfControls, recursive layer assignment, renderer toggling, an MD5
 * hex digest, a day count since registration read from Backup, and list formatting. The fades pass
 * the target control as the tween's update parameter, which DFUpdateOpacity casts back to set the
 * value.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;

using UnityEngine;

public class Helper
{
    public const int LAYER_DEFAULT = 0x0;
    /// <summary>
    /// Layer index 16 rather than a bit mask, since SetLayer assigns it directly to
    /// GameObject.layer.
    /// </summary>
    public const int LAYER_GAME_EFFECT = 0x10;

    /// <summary>
    /// Accepts a boxed int or long, casting a long down to int; any other boxed type throws
    /// InvalidCastException.
    /// </summary>
    public static int ToInt(object o)
    {
        return (o is int) ? (int) o : (int) (long) o;
    }

    /// <summary>
    /// Tests long, then int, then float, and otherwise unboxes as double, so any other type throws
    /// InvalidCastException.
    /// </summary>
    public static float ToFloat(object o)
    {
        return (o is long) ? (long) o :
            ((o is int) ? (int) o :
            ((o is float) ? (float) o : (float) (double) o));
    }

    public static T ToEnum<T>(string value)
    {
        return (T) Enum.Parse(typeof(T), value);
    }

    /// <summary>
    /// Fits LeanTween's value-with-parameter callback and silently skips a parameter that is not a
    /// dfControl.
    /// </summary>
    public static void DFUpdateOpacity(float value, object dfcontrol)
    {
        dfControl control = dfcontrol as dfControl;
        if (control != null)
        {
            control.Opacity = value;
        }
    }

    /// <summary>
    /// Shows the incoming control at opacity 0 and fades it to 1 while the outgoing one fades from
    /// its current opacity to 0; afterwards the outgoing control is hidden and reset to opacity 1
    /// so a later Show appears fully opaque. Cancelling both first keeps earlier tweens from
    /// fighting these.
    /// </summary>
    public static void DFCrossFade(dfControl controlToHide, dfControl controlToShow, float time)
    {
        LeanTween.cancel(controlToHide.gameObject);
        LeanTween.cancel(controlToShow.gameObject);
        
        controlToShow.Opacity = 0;
        controlToShow.Show();
        
        LeanTween.value(controlToShow.gameObject, DFUpdateOpacity, 0, 1, time).setOnUpdateParam(controlToShow);
        LeanTween.value(controlToHide.gameObject, DFUpdateOpacity, controlToHide.Opacity, 0, time).setOnUpdateParam(controlToHide).setOnComplete(x =>
            {
                controlToHide.Hide();
                controlToHide.Opacity = 1;
            });
    }

    public static void DFRotateLight(dfSprite sprite, bool rotate)
    {
        if (rotate)
        {
            // Turns 180 degrees over 20 s, and the clamp loop restarts each cycle from the
            // beginning.
            LeanTween.rotateZ(sprite.gameObject, 180f, 20f).setLoopClamp();
        }
        else
        {
            LeanTween.cancel(sprite.gameObject);
            sprite.transform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Walks the whole hierarchy depth-first, setting each parent before its children.
    /// </summary>
    public static void SetLayer(GameObject obj, int layer)
    {
        obj.layer = layer;
        for(int i = 0; i < obj.transform.childCount; ++i)
        {
            SetLayer(obj.transform.GetChild(i).gameObject, layer);
        }
    }

    public static void SetGameEffectLayer(GameObject obj)
    {
        SetLayer(obj, LAYER_GAME_EFFECT);
    }

    public static void SetDefaultLayer(GameObject obj)
    {
        SetLayer(obj, LAYER_DEFAULT);
    }

    public static void EnableRenderer(GameObject obj, bool enable)
    {
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderers)
        {
            r.enabled = enable;
        }
    }

    /// <summary>
    /// ASCII encoding turns any non-ASCII character into '?' before hashing; the 16-byte digest
    /// becomes 32 lowercase hex characters.
    /// </summary>
    public static string ComputeHash(string s)
    {
        MD5 md5 = MD5.Create();
        byte[] buff = md5.ComputeHash(Encoding.ASCII.GetBytes(s));
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < buff.Length; i++)
        {
            sb.Append(buff[i].ToString("x2"));
        }
        return sb.ToString();
    }

    public static string GetVersion()
    {
        return string.Empty;
    }

    /// <summary>
    /// Whole days from regDate to today, or 0 while regDate is DateTime.MinValue as ResetMap leaves
    /// it; e.g. regDate at midnight three days ago gives 3.
    /// </summary>
    public static int GetGameDay()
    {
        int gameDay = 0;
        DateTime regDate = Backup.instance.regDate;
        if (regDate != DateTime.MinValue)
        {
            gameDay = DateTime.Today.Subtract(regDate).Days;
        }
        return gameDay;
    }

    /// <summary>
    /// Adds ", " after each item and then trims the last one; e.g. {1, 2} gives "[1, 2]" and an
    /// empty list gives "[]".
    /// </summary>
    public static string ToString<T>(IList<T> lst)
    {
        StringBuilder sb = new StringBuilder("[");
        int count = 0;
        foreach (T t in lst)
        {
            sb.Append(t).Append(", ");
            ++count;
        }
        if (count > 0)
        {
            sb.Length -= 2;
        }
        sb.Append("]");
        return sb.ToString();
    }
}
