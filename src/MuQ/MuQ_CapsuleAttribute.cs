/*
 * Component attributes that lay out and paint a MuQ component as a capsule-shaped body. Layout
 * sizes Bounds from the larger of the input and output parameter counts, spaces the parameter
 * pivots evenly down the left and right edges, and then fits a grip rectangle around each pivot.
 * Render paints only the Objects channel itself. Below zoom 1 it draws a rounded fill, plus the
 * logo above zoom 0.6. At zoom 1 or more it calls the subclass's RenderCapsule and then adds a
 * locked or hidden overlay. The remaining members are static geometry helpers and text helpers
 * that use the shared font and brush fields, intended for subclasses' RenderCapsule code.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;

namespace MuQ
{
    /// <summary>
    ///     自定义GH_ComponentAttributes 胶囊 肩带样式
    /// </summary>
    public abstract class MuQ_CapsuleAttribute : GH_ComponentAttributes
    {
        /// <summary>
        ///     画笔缓存
        /// </summary>
        public Brush CurrentBrush;

        /// <summary>
        ///     电池组件
        /// </summary>
        public MuQ_Component Comp;


        /// <summary>
        /// Render picks one of these two brushes each frame depending on whether the component is
        /// selected, and stores the choice in CurrentBrush.
        /// </summary>
        public Brush FillerBrush = Brushes.DimGray;
        public Brush SelectedBrush = Brushes.DarkOliveGreen;


        public SolidBrush AtBrush = new SolidBrush(Color.WhiteSmoke);

        public Font AtFont = new Font("Arial", 6, FontStyle.Regular);
        public Pen AtPen = new Pen(Color.WhiteSmoke);

        /// <summary>
        /// The gradient fades vertically from opaque black at y 0 to fully transparent at y 20.
        /// </summary>
        public LinearGradientBrush BlackGradBrush = new LinearGradientBrush(new PointF(0, 0), new PointF(0, 20), Color.Black,
            Color.FromArgb(0, 0, 0, 0));

        /// <summary>
        /// The same offset is used by SetBound and GetGripGap, so pivots are spaced only inside the
        /// padded band.
        /// </summary>
        private readonly float BoundRibOffset = 5f; // gap at top and bottom
        public float BoundWidth = 120f;
        public int LogoSize = 50;


        /// <summary>
        /// This is the size of each grip rectangle; its height also sets how much body height each
        /// parameter slot takes.
        /// </summary>
        public SizeF Param_Size = new SizeF(30, 12);


        public Font TitleFont = new Font("Arial", 4, FontStyle.Regular);

        /// <summary>
        ///     构造方法
        /// </summary>
        /// <param name="_owner">电池组件实例</param>
        public MuQ_CapsuleAttribute(MuQ_Component _owner) : base(_owner)
        {
            Comp = _owner;
        }

        public PointF Center => GetCenter(Bounds);


        private int GetMaxParamNumber()
        {
            var ps = Owner.Params;
            // One slot more than the longer parameter list is reserved. Example: 3 inputs and 2
            // outputs give 4 slots, so the body height is 4 × 12 + 2 × 5 = 58.
            return Math.Max(ps.Input.Count, ps.Output.Count) + 1;
        }

        public virtual RectangleF SetBound()
        {
            // The pivot is rounded to whole pixels before the fixed-width body is centred on it.
            return CenterRect(Point.Round(Pivot), BoundWidth, GetMaxParamNumber() * Param_Size.Height + 2 * BoundRibOffset);
        }

        public virtual float GetGripGap(int c)
        {
            // The inner height is split into c + 1 gaps, so c pivots sit strictly between the
            // padded edges. Example: height 58 and c = 3 give (58 − 10) / 4 = 12, so the pivots
            // land at 12, 24 and 36 below the inner top.
            return (Bounds.Height - 2 * BoundRibOffset) / (c + 1);
        }

        /// <summary>
        ///     设置参数轴位置
        /// </summary>
        public virtual void SetupPivots()
        {
            var ps = Owner.Params;
            float inGap = GetGripGap(ps.Input.Count);
            float outGap = GetGripGap(ps.Output.Count);


            var top = Bounds.Top + BoundRibOffset;
            // Because top += inGap is evaluated before it is used, the first pivot sits one gap
            // below the inner top rather than on it.
            foreach (var i in Owner.Params.Input) i.Attributes.Pivot = new PointF(Bounds.Left, top += inGap);

            top = Bounds.Top + BoundRibOffset;
            foreach (var i in Owner.Params.Output) i.Attributes.Pivot = new PointF(Bounds.Right, top += outGap);
        }

        public RectangleF InputParamBound(PointF p)
        {
            // The rectangle starts ParamSlide left of the pivot. With the defaults it spans from
            // pivot − 12 to pivot + 18, so 12 units stick out past the left edge. It is centred
            // vertically on the pivot.
            return new RectangleF(p - new SizeF(ParamSlide, Param_Size.Height / 2), Param_Size);
        }

        /// <summary>
        /// Virtual so that subclasses can change how far grips stick out from the body edge.
        /// </summary>
        public virtual float ParamSlide => Param_Size.Height;

        public RectangleF OutputParamBound(PointF p)
        {
            // This mirrors InputParamBound. With the defaults it spans from pivot − 18 to pivot +
            // 12, so 12 units stick out past the right edge.
            return new RectangleF(p - new SizeF(Param_Size.Width - ParamSlide, Param_Size.Height / 2), Param_Size);
        }

        private void SetupGripBounds()
        {
            // HasInputGrip separates input parameters from output parameters, so each one gets the
            // grip shape for its side.
            foreach (var i in Owner.Params.Select(i => i.Attributes))
                i.Bounds = i.HasInputGrip ? InputParamBound(i.Pivot) : OutputParamBound(i.Pivot);
        }

        /// <summary>
        ///     ——[核心]设置肩带范围
        /// </summary>
        protected override void Layout()
        {
            // The order matters: the pivots read Bounds, and the grip bounds read the pivots.
            Bounds = SetBound();
            SetupPivots();
            SetupGripBounds();
        }

        /// <summary>
        /// 渲染数据流
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="graphics"></param>
        /// <param name="channel"></param>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects)
            {
                base.Render(canvas, graphics, channel); // Renders params name 和 肩带
                return;
            }


            CurrentBrush = Selected ? SelectedBrush : FillerBrush;

            // The zoom thresholds trade detail for speed: below 1 only a rounded fill is drawn,
            // and the logo is added only between 0.6 and 1.
            if (canvas.Viewport.Zoom < 1)
            {
                using (var path = RoundedBounds(4)) graphics.FillPath(CurrentBrush, path);
                if (canvas.Viewport.Zoom > 0.6) DrawLogo(graphics);
            }
            else
            {
                RenderCapsule(graphics);
                if (Owner.Locked)
                    
                {
                    // A locked component gets a translucent dark overlay inset 3 units and a red
                    // diagonal line from the top-left corner to the bottom-right corner of Bounds.
                    using (var brush = new SolidBrush(Color.FromArgb(140, 80, 80, 80))) using (var path = LockerBound())
                        graphics.FillPath(brush, path);
                    using (var pen = new Pen(Color.DarkRed, 2))
                        graphics.DrawLine(pen, Bounds.Location, new PointF(Bounds.X + Bounds.Width, Bounds.Y + Bounds.Height));
                }
                else
                {
                    // The lighter hidden overlay is only reached when the component is not locked,
                    // so a locked component never shows both overlays.
                    if (Owner.Hidden)
                        using (var brush = new SolidBrush(Color.FromArgb(100, 150, 150, 150))) using (var path = LockerBound())
                            graphics.FillPath(brush, path);

                }
            }
        }

        private GraphicsPath LockerBound()
        {
            var bo = Bounds;
            // A negative Inflate shrinks each side by 3, keeping the overlay inside the body's
            // outline.
            bo.Inflate(-3, -3);
            return CreateRoundedPath(bo, 3);
        }

        /// <summary>
        /// Render calls this only at zoom 1 or more, and the lock and hidden overlays are painted
        /// over whatever it draws.
        /// </summary>
        internal abstract void RenderCapsule(Graphics graphics);


        // ReSharper disable once InconsistentNaming
        public static RectangleF CenterRect(PointF p, float width, float height)
        {
            return new RectangleF(p.X - width / 2, p.Y - height / 2, width, height);
        }

        public static GraphicsPath CreateRoundedPath(RectangleF rec, float r)
        {
            return CreateRoundedPath(rec, r, r, r, r);
        }

        /// <summary>
        /// r0 to r3 are the top-left, top-right, bottom-right and bottom-left radii. Each arc is a
        /// quarter circle in a square of side 2r, and closing the figure joins the arcs with
        /// straight edges.
        /// </summary>
        public static GraphicsPath CreateRoundedPath(RectangleF rec, float r0, float r1, float r2, float r3)
        {
            var path = new GraphicsPath();
            path.StartFigure();
            path.AddArc(rec.X, rec.Y, 2 * r0, 2 * r0, 180, 90);
            path.AddArc(rec.X + rec.Width - 2 * r1, rec.Y, 2 * r1, 2 * r1, 270, 90);
            path.AddArc(rec.X + rec.Width - 2 * r2, rec.Y + rec.Height - 2 * r2, 2 * r2, 2 * r2, 0, 90);
            path.AddArc(rec.X, rec.Y + rec.Height - 2 * r3, 2 * r3, 2 * r3, 90, 90);
            path.CloseFigure();
            return path;
        }

        /// <summary>
        ///     绘画组件logo
        /// </summary>
        /// <param name="g"></param>
        /// <param name="p"></param>
        public void DrawLogo(Graphics g, PointF p)
        {
            // When the component has no logo, nothing is drawn.
            if (Comp.Logo == null) return;
            DrawImage(g, Comp.Logo, p, LogoSize);
        }

        /// <summary>
        ///     绘画组件logo
        ///     自动绑定喷码中心
        /// </summary>
        /// <param name="g"></param>
        public void DrawLogo(Graphics g)
        {
            if (Comp.Logo == null) return;
            DrawImage(g, Comp.Logo, Center, LogoSize);
        }

        /// <summary>
        ///     移动矩形
        /// </summary>
        /// <param name="r"></param>
        /// <param name="o"></param>
        /// <returns></returns>
        public static RectangleF ShrinkRect(RectangleF r, float o)
        {
            // The rectangle moves by o on both axes and loses o from its width and height, so its
            // right and bottom edges stay where they were. Example: (0, 0, 10, 10) with o = 2
            // becomes (2, 2, 8, 8).
            r.Offset(o, o);
            r.Width -= o;
            r.Height -= o;
            return r;
        }

        public static RectangleF Square(PointF center, float size)
        {
            var square = new SizeF(size, size);
            var location = new PointF(center.X - size / 2, center.Y - size / 2);
            return new RectangleF(location, square);
        }

        public static Rectangle Square(Point center, int size)
        {
            var square = new Size(size, size);
            // Integer division rounds the half-size down. Example: size 5 centred at (10, 10)
            // gives the location (8, 8).
            var location = new Point(center.X - size / 2, center.Y - size / 2);
            return new Rectangle(location, square);
        }


        /// <summary>
        ///     画正方形 在指定矩形内
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static RectangleF LeftSquare(RectangleF r)
        {
            // The square's side equals the rectangle's height, and the square is anchored at the
            // rectangle's top-left corner.
            var size = new SizeF(r.Height, r.Height);
            return new RectangleF(r.Location, size);
        }

        /// <summary>
        /// 画正方形 在指定矩形内右侧
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static RectangleF RightSquare(RectangleF r)
        {
            var size = new SizeF(r.Height, r.Height);
            // X is shifted so that the square's right edge meets the rectangle's right edge.
            r.X += r.Width - r.Height;
            return new RectangleF(r.Location, size);
        }

        //计算矩形中心点
        public static PointF GetCenter(RectangleF r)
        {
            return new PointF(r.X + r.Width / 2, r.Y + r.Height / 2);
        }

        //画个圆
        public static void DrawCircle(PointF center, float radius, Brush b, Graphics g)
        {
            // The value passed as radius becomes the side of the bounding square, so the drawn
            // circle's diameter equals that value.
            g.FillEllipse(b, Square(center, radius));
        }

        public static void DrawCircle(PointF center, float radius, Pen p, Graphics g)
        {
            g.DrawEllipse(p, Square(center, radius));
        }

        public static void DrawCircle(PointF center, float radius, Brush b, Pen p, Graphics g)
        {
            var r = Square(center, radius);
            g.FillEllipse(b, r);
            g.DrawEllipse(p, r);
        }

        /// <summary>
        ///     获取组件中心点
        /// </summary>
        /// <returns></returns>
        public Point GetCenter()
        {
            return Point.Round(Center);
        }

        #region 绘画文字辅助函数

        /// <summary>
        ///     画左文字,文字会垂直居中
        /// </summary>
        /// <param name="g"></param>
        /// <param name="t"></param>
        /// <param name="p"></param>
        /// <param name="offset"></param>
        public void DrawTextLeft(Graphics g, string t, PointF p, float offset)
        {
            // Font.Height is an int, so the half-height is rounded down before p is shifted up to
            // centre the text on it vertically.
            var hf = AtFont.Height / 2;
            p.Y -= hf;
            p.X += offset;
            g.DrawString(t, AtFont, AtBrush, p);
        }

        /// <summary>
        ///     画左文字,文字会垂直居中
        /// </summary>
        /// <param name="g"></param>
        /// <param name="t"></param>
        /// <param name="r"></param>
        /// <param name="offset"></param>
        public void DrawTextLeft(Graphics g, string t, RectangleF r, float offset)
        {
            // This centres the text within r. Example: font height 10 and rectangle height 12 give
            // −1, which moves the text down 1. X also skips a square the size of the rectangle's
            // height, leaving room for a LeftSquare icon.
            var hf = (AtFont.Height - r.Height) / 2;
            var p = r.Location;
            p.Y -= hf;
            p.X += offset + r.Height;
            g.DrawString(t, AtFont, AtBrush, p);
        }

        /// <summary>
        ///     画右文字
        /// </summary>
        /// <param name="g"></param>
        /// <param name="t"></param>
        /// <param name="p"></param>
        /// <param name="offset"></param>
        public void DrawTextRight(Graphics g, string t, PointF p, float offset)
        {
            var hf = AtFont.Height / 2;
            // The text is measured so that its right end stops offset units to the left of p.
            var size = g.MeasureString(t, AtFont);
            p.Y -= hf;
            p.X -= offset + size.Width;
            g.DrawString(t, AtFont, AtBrush, p);
        }

        /// <summary>
        ///     画右文字,在矩形内右对齐,垂直居中
        /// </summary>
        /// <param name="g"></param>
        /// <param name="t"></param>
        /// <param name="r"></param>
        /// <param name="offset"></param>
        public void DrawTextRight(Graphics g, string t, RectangleF r, float offset)
        {
            var p = r.Location;
            p.Y += r.Height / 2;
            // The anchor is the left edge of the RightSquare area at mid-height, so the
            // right-aligned text ends just before that square.
            p.X += r.Width - r.Height; // 自变
            DrawTextRight(g, t, p, offset);
        }

        /// <summary>
        ///     画中文本，Y轴中点
        /// </summary>
        /// <param name="g"></param>
        /// <param name="t"></param>
        /// <param name="p"></param>
        public void DrawTextCenter(Graphics g, string t, PointF p, Color c)
        {
            GH_GraphicsUtil.RenderCenteredText(g, t, AtFont, c, p);
        }

        /// <summary>
        ///     画中文本，Y轴中点 白色
        /// </summary>
        public void DrawTextCenter(Graphics g, string t, PointF p)
        {
            // This uses the colour of the shared AtBrush, so changing AtBrush changes the default
            // text colour.
            GH_GraphicsUtil.RenderCenteredText(g, t, AtFont, AtBrush.Color, p);
        }

        #endregion

        #region 辅助绘画函数

        public static void DrawImage(Graphics g, Bitmap image, PointF p)
        {
            // This centres the image on p at its native size; the integer halving can shift it by
            // half a pixel.
            p.X -= image.Width / 2;
            p.Y -= image.Height / 2;
            g.DrawImage(image, p);
        }

        public static void DrawImage(Graphics g, Bitmap image, PointF p, int size)
        {
            // Unlike the other overload, this scales the image into a size × size square centred
            // on p rounded to whole pixels.
            var r = Square(Point.Round(p), size);
            g.DrawImage(image, r);
        }
        
        
        #endregion

        #region  快捷器件 绘制

        /// <summary>
        ///     ——底部区域
        /// </summary>
        /// <param name="height">高度</param>
        /// <returns></returns>
        public RectangleF BottomRib(float height)
        {
            var bo = Bounds;
            // The result is a strip of the given height along the bottom of Bounds, spanning its
            // full width.
            bo.Y += Bounds.Height - height;
            bo.Height = height;
            return bo;
        }

        /// <summary>
        ///     ——顶部区域
        /// </summary>
        /// <param name="height"></param>
        /// <returns></returns>
        public RectangleF TopRib(float height)
        {
            var bo = Bounds;
            bo.Height = height;
            return bo;
        }




        public GraphicsPath RoundedBounds(float fillet)
        {
            // The same fillet is used for all four corners.
            return CreateRoundedPath(Bounds, fillet, fillet, fillet, fillet);
        }



        #endregion
    }





}
