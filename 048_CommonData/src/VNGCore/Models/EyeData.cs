/*
 * Models eye-tracking samples: EyePoint holds an X/Y position, EyeData adds blink and eye state
 * for one eye, TargetData adds focus and an optional parameter, and EyesData bundles a timestamp,
 * both eyes, an optional target, state and bitmap. EyesData.Clone copies both eyes and the target
 * but shares the Bitmap array, while its copy constructor shares every reference. ShouldSerialize
 * methods, which Json.NET honours by naming convention, trim the JSON output.
 */
using System;

namespace VNGCore.Models
{
    public class EyePoint : ICloneable
    {
        public EyePoint() { }

        public EyePoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public EyePoint(EyePoint p)
        {
            X = p.X;
            Y = p.Y;
        }

        public float X { get; set; }
        public float Y { get; set; }

        public virtual object Clone()
        {
            return new EyePoint(this.X, this.Y);
        }
    }

    public class EyeData : EyePoint, ICloneable
    {
        public EyeData() { }
        public EyeData(EyePoint point, bool isBlinking = false, EyeStates eyeStates = EyeStates.None) : base(point)
        {
            IsBlinking = isBlinking;
            EyeState = eyeStates;
        }

        public EyeData(EyeData eyeData) : base(eyeData)
        {
            IsBlinking = eyeData.IsBlinking;
            EyeState = eyeData.EyeState;
        }
        public EyeData(float x, float y, bool isBlinking = false, EyeStates eyeState = EyeStates.None) : base(x, y)
        {
            IsBlinking = isBlinking;
            EyeState = eyeState;
        }

        public bool IsBlinking { get; set; }
        public EyeStates EyeState { get; set; }


        public override object Clone()
        {
            return new EyeData(X, Y, IsBlinking, EyeState);
        }

        /// <summary>
        /// Lets the serializer omit IsBlinking when it is false.
        /// </summary>
        public bool ShouldSerializeIsBlinking()
        {
            return IsBlinking;
        }
    }

    public class TargetData : EyePoint, ICloneable
    {
        public TargetData() { }
        public TargetData(TargetData t) : base(t)
        {
        }
        
        public TargetData(EyePoint a) : base(a)
        {
        }

        public TargetData(float x, float y) : base(x, y)
        {
        }

        public bool Focus { get; set; }
        public float? Parameter { get; set; }

        /// <summary>
        /// Declared new, not override: a call through an EyePoint reference runs EyePoint.Clone and
        /// yields a plain EyePoint without Focus or Parameter, while calls on a TargetData
        /// reference, as in EyesData.Clone, or through ICloneable, which this class relists, run
        /// this one.
        /// </summary>
        public new object Clone()
        {
            return new TargetData(X, Y) {Focus = Focus, Parameter = Parameter};
        }
    }

    public class EyesData : ICloneable
    {
        /// <summary>
        /// ThreadStatic: each thread has its own copy, starting false, so setting it on one thread
        /// does not affect serialization on another.
        /// </summary>
        [ThreadStatic] private static bool s_includeBitmapInJson;

        public static bool IncludeBitmapInJson
        {
            get { return s_includeBitmapInJson; }
            set { s_includeBitmapInJson = value; }
        }

        public EyeData Left { get; set; } = new EyeData();

        public EyeData Right { get; set; } = new EyeData();

        public EyesData() { }

        /// <summary>
        /// Shallow copy: both EyeData objects, Target and Bitmap are shared with the source, so
        /// edits to them show in both; Clone gives independent eyes.
        /// </summary>
        public EyesData(EyesData eyesData)
        {
            DateTime = eyesData.DateTime;
            Left = eyesData.Left;
            Right = eyesData.Right;
            Target = eyesData.Target;
            State = eyesData.State;
            Bitmap = eyesData.Bitmap;
        }

        public DateTime DateTime { get; set; }


        /// <summary>
        /// The getter maps 0 to Left and any other value to Right, but the setter maps only 1 to
        /// Right, so index 2 reads Right and writes Left.
        /// </summary>
        public EyeData this[int eye]
        {
            get { return eye != 0 ? Right : Left; }
            set
            {
                if (eye == 1)
                    Right = value;
                else
                    Left = value;
            }
        }

        /// <summary>
        /// The getter returns Right for any side other than Left, while the setter writes Right
        /// only for EyeSide.Right and Left for every other value.
        /// </summary>
        public EyeData this[EyeSide eye]
        {
            get { return eye != EyeSide.Left ? Right : Left; }
            set
            {
                if (eye == EyeSide.Right)
                    Right = value;
                else
                    Left = value;
            }
        }

        public EyeData GetEyeData(int eye) { return eye != 0 ? Right : Left; }

        public EyeData GetEyeData(EyeSide eye) { return eye != EyeSide.Left ? Right : Left; }

        public void SetEyeData(int eye, EyeData eyeData)
        {
            if (eye == 0)
                Left = eyeData;
            else
                Right = eyeData;
        }

        public byte[] Bitmap { get; set; }

        public TargetData Target { get; set; }

        public float? State { get; set; }

        public long Ticks() => DateTime.Ticks;

        /// <summary>
        /// Divides ticks by 10,000 per millisecond, e.g. 25,000 ticks give 2.5.
        /// </summary>
        public double Milliseconds() => this.Ticks() / (double) TimeSpan.TicksPerMillisecond;

        public virtual object Clone()
        {
            return new EyesData() {DateTime = DateTime, Bitmap = Bitmap, Left = (EyeData) Left.Clone(), Right = (EyeData) Right.Clone(), Target = (TargetData) Target?.Clone(), State = State};
        }

        public bool ShouldSerializeTarget()
        {
            return Target != null;
        }

        public bool ShouldSerializeBitmap()
        {
            // Bitmaps are written only while the flag is set on the serializing thread and the
            // array holds at least one byte.
            return IncludeBitmapInJson && Bitmap != null && Bitmap.Length > 0;
        }

        public bool ShouldSerializeState()
        {
            return State.HasValue;
        }
    }
}
