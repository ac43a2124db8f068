/*
 * Declares a view factory for one item of one wheel, plus the callback type that factory receives
 * as its childChanged argument.
 */
using System;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.OS;
using Android.Animation;
using Android.Text;
using Android.Views.Animations;

using Java.Lang;

namespace Valvonix
{
#region Delegate
#pragma warning disable 3009
/// <summary>
/// Signature of the childChanged argument below, taking a view and a flag.
/// </summary>
public delegate void MeasureItem(Android.Views.View view, bool shouldInvalidate);
/// <summary>
/// The returned view may be reusableView itself or a new one.
/// </summary>
public delegate Android.Views.View ItemFactoryDelegate(Android.Content.Context context, int wheelIndex, int itemIndex, Android.Views.View reusableView, bool isSelected, 
                                                        object data, Android.Graphics.Rect rect, MeasureItem childChanged);
#endregion Delegate
}
