/*
 * Bridges WPF vector, point and 3D model types with System.Numerics, and adds visual-tree,
 * sequence, rendering and task helpers for WPF code. The two dispatcher continuation methods share
 * one cached scheduler built on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace Utilities
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Doubles are narrowed to float, so precision drops and values beyond float range become
        /// infinity.
        /// </summary>
        public static System.Numerics.Vector3 ToVector3(this Vector3D v)
        {
            return new System.Numerics.Vector3((float)v.X, (float)v.Y, (float)v.Z);
        }
        public static Vector3D ToVector3D(this System.Numerics.Vector3 v)
        {
            return new Vector3D(v.X, v.Y, v.Z);
        }
        /// <summary>
        /// Normalizing a zero vector gives NaN components here, unlike the Vector3D and Vector
        /// overloads below, which return zero unchanged.
        /// </summary>
        public static System.Numerics.Vector3 AsNormalized(this System.Numerics.Vector3 v)
        {
            return System.Numerics.Vector3.Normalize(v);
        }
        public static System.Numerics.Vector2 ToVector2(this System.Windows.Vector v)
        {
            return new System.Numerics.Vector2((float)v.X, (float)v.Y);
        }
        public static System.Windows.Vector ToVector(this System.Numerics.Vector2 v)
        {
            return new System.Windows.Vector(v.X, v.Y);
        }
        /// <summary>
        /// Projects onto the XZ plane, for example (1, 2, 3) becomes (1, 0, 3).
        /// </summary>
        public static Vector3D IgnoreY(this Vector3D v)
        {
            return new Vector3D(v.X, 0, v.Z);
        }
        public static System.Numerics.Vector3 IgnoreY(this System.Numerics.Vector3 v)
        {
            return new System.Numerics.Vector3(v.X, 0, v.Z);
        }
        /// <summary>
        /// Drops Z, keeping X and Y.
        /// </summary>
        public static Vector ToVectorXY(this Vector3D v)
        {
            return new Vector(v.X, v.Y);
        }
        public static System.Numerics.Vector2 ToVector2XY(this System.Numerics.Vector3 v)
        {
            return new System.Numerics.Vector2(v.X, v.Y);
        }
        public static Point ToPointXY(this Point3D p)
        {
            return new Point(p.X, p.Y);
        }


        public static System.Numerics.Vector2 AsNormalized(this System.Numerics.Vector2 v)
        {
            return System.Numerics.Vector2.Normalize(v);
        }
        public static Vector3D AsNormalized(this Vector3D v)
        {
            Vector3D result = v;
            // The length check keeps a zero vector as (0, 0, 0) instead of the NaN that Normalize
            // would give; v is a struct, so the caller's copy is never changed.
            if (result.Length > 0) result.Normalize();
            return result;
        }
        public static Vector AsNormalized(this Vector v)
        {
            Vector result = v;
            if (result.Length > 0) result.Normalize();
            return result;
        }



        /// <summary>
        /// The search starts at the parent, so depObj itself is never returned even if it is a T,
        /// and the result is null when no visual ancestor matches.
        /// </summary>
        public static T GetParentOfType<T>(this DependencyObject depObj)
        where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(depObj);

            while (parent != null && !(parent is T))
                parent = VisualTreeHelper.GetParent(parent);

            return parent as T;
        }



        /// <summary>
        /// Splits a sequence into consecutive groups: five items with size 2 give [a, b], [c, d],
        /// [e]; an empty sequence gives no chunks.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Chunk<T>(this IEnumerable<T> list, int chunkSize)
        {
            // As an iterator method, this check runs only when enumeration starts, not when Chunk
            // is called.
            if (chunkSize <= 0)
                throw new ArgumentException("chunkSize must be greater than 0.");

            while (list.Any())
            {
                yield return list.Take(chunkSize);
                // Each step stacks another Skip on the source, so every Any check and every chunk
                // enumerates the source again from its start.
                list = list.Skip(chunkSize);
            }
        }

        /// <summary>
        /// Paints the visual through a VisualBrush into a rectangle of the requested size, so the
        /// visual is scaled to fill it; 100.4 by 50 yields a 101 by 50 pixel bitmap at 96 DPI.
        /// </summary>
        public static BitmapSource RenderBitmap2(this Visual visual, double renderWidth, double renderHeight)
        {
            var visualBrush = new VisualBrush(visual);
            var drawingVisual = new DrawingVisual();
            var drawingContext = drawingVisual.RenderOpen();

            // The drawing context must be closed before Render, or the rectangle is not yet part
            // of the visual's content.
            using (drawingContext)
            {
                drawingContext.DrawRectangle(visualBrush, null, new Rect(0, 0, renderWidth, renderHeight));
            }

            var bitmap = new RenderTargetBitmap(
                (int)Math.Ceiling(renderWidth),
                (int)Math.Ceiling(renderHeight),
                96,
                96,
                PixelFormats.Pbgra32);

            bitmap.Render(drawingVisual);

            return bitmap;
        }

        /// <summary>
        /// Created once and reused by both ContinueWithDispatcher overloads.
        /// </summary>
        static System.Threading.Tasks.TaskScheduler _dispatcherTaskScheduler;
        public static System.Threading.Tasks.Task ContinueWithDispatcher(this System.Threading.Tasks.Task task, Action<System.Threading.Tasks.Task> continuationAction)
        {
            // FromCurrentSynchronizationContext captures whichever context is current, so it is
            // invoked on the application's UI dispatcher and waited on; Application.Current must
            // exist.
            if (_dispatcherTaskScheduler == null)
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => _dispatcherTaskScheduler = System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext())).Wait();

            // With no continuation options, the action runs on the UI thread whether the task
            // succeeded, faulted or was cancelled.
            return task.ContinueWith(continuationAction, _dispatcherTaskScheduler);
        }

        public static System.Threading.Tasks.Task ContinueWithDispatcher<TResult>(this System.Threading.Tasks.Task<TResult> task, Action<System.Threading.Tasks.Task<TResult>> continuationAction)
        {
            if (_dispatcherTaskScheduler == null)
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => _dispatcherTaskScheduler = System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext())).Wait();

            return task.ContinueWith(continuationAction, _dispatcherTaskScheduler);
        }

        public static System.Windows.Media.Media3D.ModelUIElement3D ToModelUIElement3D(this System.Windows.Media.Media3D.Model3D model3D)
        {
            return new System.Windows.Media.Media3D.ModelUIElement3D { Model = model3D };
        }

        public static System.Windows.Media.Media3D.GeometryModel3D ToGeometryModel3D(this System.Windows.Media.Media3D.Geometry3D geometry3D, System.Windows.Media.Media3D.Material material)
        {
            return new System.Windows.Media.Media3D.GeometryModel3D(geometry3D, material);
        }
    }
}
