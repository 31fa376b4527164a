// Replacement for the host's image library: a contour (shape) model and its search, plain C#.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Point = System.Windows.Point;

namespace FlowVisualStudio.ImageOperate
{
    public static partial class FV
    {
        /// <summary>
        /// Search steps used where the model leaves them null: degrees and scale.
        /// </summary>
        private const double DefaultAngleStep = 1, DefaultScaleStep = 0.01;

        /// <summary>
        /// 创建模板：轮廓点以其中心为原点（OriginRow, OriginCol），连同创建参数序列化为XldData；没有轮廓点时抛出异常
        /// </summary>
        public static void CreateScaledShapeModelXld(PathPointCollection contours, int? numLevels, double angleStart, double angleEnd, double? angleStep,
            double scaleMin, double scaleMax, double? scaleStep, int minContrast, out byte[] xldData, out double originRow, out double originCol)
        {
            List<Point> points = contours.Items.SelectMany(t => t.Points).ToList();
            if (points.Count == 0)
                throw new ArgumentException("模板没有轮廓点");
            originRow = points.Average(t => t.Y);
            originCol = points.Average(t => t.X);
            double row = originRow, col = originCol;
            var model = new ShapeModel
            {
                OriginRow = row,
                OriginCol = col,
                Contours = contours.Items.Where(t => t.Points.Count > 0)
                    .Select(t => t.Points.SelectMany(p => new[] { p.X - col, p.Y - row }).ToArray()).ToList(),
                NumLevels = numLevels,
                AngleStart = angleStart,
                AngleEnd = angleEnd,
                AngleStep = angleStep,
                ScaleMin = scaleMin,
                ScaleMax = scaleMax,
                ScaleStep = scaleStep,
                MinContrast = minContrast,
            };
            xldData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(model));
        }

        /// <summary>
        /// 从XldData还原模型及其轮廓（原始图像坐标）
        /// </summary>
        public static void TransformModelFromModelBytes(byte[] xldData, out object modelHandle, out PathPointCollection contours)
        {
            ShapeModel model = ShapeModel.FromBytes(xldData);
            modelHandle = model;
            contours = model.ContoursAt(model.OriginRow, model.OriginCol, 0, 1);
        }

        /// <summary>
        /// 合并多个模板为一个模型对象；没有模板时什么也找不到
        /// </summary>
        public static object CombineModels(ModelBytes[] models)
        {
            return models.Where(t => t?.XldData != null).Select(t => ShapeModel.FromBytes(t.XldData)).ToList();
        }

        /// <summary>
        /// 在图像中查找模型：在角度（度）和缩放范围内，以落在图像边缘（梯度不小于模型的MinContrast，
        /// 一个像素以内）的模型点所占比例为得分；返回得分不小于minScore的匹配个数（最多numMatches个，
        /// 重叠超过maxOverLap的两个只留得分高的），以及最好的一个的原点行列、角度、缩放、得分和结果对象。
        /// The search runs on a pyramid level of its own choosing, then at full resolution to whole pixels;
        /// subPix and numLevels are not used.
        /// </summary>
        public static int FindScaledShapeModelXld(Bitmap image, object model, double angleStart, double angleEnd, double scaleMin, double scaleMax,
            double minScore, int numMatches, double maxOverLap, string subPix, int numLevels, double greediness,
            out double row, out double col, out double angle, out double scale, out double score, out object result)
        {
            row = col = angle = scale = score = 0;
            result = null;
            var models = (model as List<ShapeModel>)?.Where(t => t.PointCount > 0).ToList();
            if (models == null || models.Count == 0)
                return 0;

            byte[] gray = ToGray(image);
            var matches = new List<ShapeMatch>();
            foreach (ShapeModel shapeModel in models)
            {
                matches.AddRange(new ShapeSearch(gray, image.Width, image.Height, shapeModel, minScore, greediness)
                    .Find(angleStart, angleEnd, scaleMin, scaleMax, Math.Max(10, 4 * numMatches)));
            }

            var kept = new List<ShapeMatch>();
            foreach (ShapeMatch match in matches.Where(t => t.Score >= minScore).OrderByDescending(t => t.Score))
            {
                if (kept.Count < numMatches && kept.All(t => t.Overlap(match) <= maxOverLap))
                    kept.Add(match);
            }
            if (kept.Count == 0)
                return 0;
            ShapeMatch best = kept[0];
            row = best.Row;
            col = best.Col;
            angle = best.Angle;
            scale = best.Scale;
            score = best.Score;
            result = best;
            return kept.Count;
        }

        /// <summary>
        /// 匹配结果的模型轮廓，移到其位姿
        /// </summary>
        public static PathPointCollection GetShapeModelContours(object result)
        {
            var match = (ShapeMatch)result;
            return match.Model.ContoursAt(match.Row, match.Col, match.Angle, match.Scale);
        }

        /// <summary>
        /// 裁剪轮廓：矩形内的部分，每段连续的点成一条轮廓
        /// </summary>
        public static void CropContourXld(PathPointCollection contours, System.Windows.Rect rect, out PathPointCollection cropped)
        {
            cropped = new PathPointCollection();
            foreach (PathPoint contour in contours.Items)
            {
                var part = new List<Point>();
                foreach (Point point in contour.Points.Concat(new[] { new Point(double.NaN, double.NaN) }))
                {
                    // Compared by hand: Mono's Rect.Contains does not answer as WPF's does.
                    if (point.X >= rect.Left && point.X <= rect.Right && point.Y >= rect.Top && point.Y <= rect.Bottom)
                    {
                        part.Add(point);
                        continue;
                    }
                    if (part.Count > 1)
                        cropped.Add(new PathPoint(part));
                    part = new List<Point>();
                }
            }
        }

        /// <summary>
        /// The model: contour points relative to the origin (X column, Y row offsets) and its creation settings.
        /// </summary>
        internal sealed class ShapeModel
        {
            public double OriginRow { get; set; }
            public double OriginCol { get; set; }
            public List<double[]> Contours { get; set; }
            public int? NumLevels { get; set; }
            public double AngleStart { get; set; }
            public double AngleEnd { get; set; }
            public double? AngleStep { get; set; }
            public double ScaleMin { get; set; }
            public double ScaleMax { get; set; }
            public double? ScaleStep { get; set; }
            public int MinContrast { get; set; }

            [JsonIgnore]
            public int PointCount => Contours.Sum(t => t.Length / 2);

            public static ShapeModel FromBytes(byte[] xldData)
            {
                return JsonConvert.DeserializeObject<ShapeModel>(Encoding.UTF8.GetString(xldData));
            }

            /// <summary>
            /// Offsets turned counter-clockwise (as shown, rows going down) by angle degrees and scaled.
            /// </summary>
            public static Point Transform(double dx, double dy, double angle, double scale)
            {
                double radians = angle * Math.PI / 180, cos = Math.Cos(radians), sin = Math.Sin(radians);
                return new Point(scale * (dx * cos + dy * sin), scale * (-dx * sin + dy * cos));
            }

            public PathPointCollection ContoursAt(double row, double col, double angle, double scale)
            {
                return new PathPointCollection(Contours.Select(c => new PathPoint(Enumerable.Range(0, c.Length / 2).Select(i =>
                {
                    Point offset = Transform(c[2 * i], c[2 * i + 1], angle, scale);
                    return new Point(col + offset.X, row + offset.Y);
                }))));
            }
        }

        private sealed class ShapeMatch
        {
            public ShapeModel Model;
            public double Row, Col, Angle, Scale, Score, Radius;

            /// <summary>
            /// The shared part of the two matches' bounding squares, over the smaller square.
            /// </summary>
            public double Overlap(ShapeMatch other)
            {
                double a = Radius * Scale, b = other.Radius * other.Scale;
                double width = Math.Min(Col + a, other.Col + b) - Math.Max(Col - a, other.Col - b);
                double height = Math.Min(Row + a, other.Row + b) - Math.Max(Row - a, other.Row - b);
                if (width <= 0 || height <= 0)
                    return 0;
                return width * height / (4 * Math.Min(a * a, b * b));
            }
        }

        /// <summary>
        /// One model searched in one image: all poses on a reduced image first, then the best ones again
        /// at full resolution, each pose scored by its share of points on an edge.
        /// </summary>
        private sealed class ShapeSearch
        {
            private readonly ShapeModel model;
            private readonly double minScore, greediness, radius, angleStep, scaleStep;
            private readonly int factor;
            private readonly EdgeMap fine, coarse;
            private readonly double[] points;

            public ShapeSearch(byte[] gray, int width, int height, ShapeModel model, double minScore, double greediness)
            {
                this.model = model;
                this.minScore = minScore;
                this.greediness = greediness;
                // Points in an order that spreads the first ones over the whole model, so that cutting a
                // pose's scoring short (greediness) does not judge it by one part alone.
                double[] all = model.Contours.SelectMany(t => t).ToArray();
                int count = all.Length / 2, stride = Math.Max(1, (int)Math.Sqrt(count));
                points = Enumerable.Range(0, stride).SelectMany(s => Enumerable.Range(0, (count - s + stride - 1) / stride).Select(k => s + k * stride))
                    .SelectMany(i => new[] { all[2 * i], all[2 * i + 1] }).ToArray();
                radius = Math.Max(1, Enumerable.Range(0, count).Max(i => Math.Sqrt(all[2 * i] * all[2 * i] + all[2 * i + 1] * all[2 * i + 1])));
                angleStep = model.AngleStep ?? DefaultAngleStep;
                scaleStep = model.ScaleStep ?? DefaultScaleStep;
                factor = 1;
                while (factor < 8 && radius / (factor * 2) >= 20)
                    factor *= 2;
                fine = new EdgeMap(gray, width, height, 1, model.MinContrast);
                coarse = factor == 1 ? fine : new EdgeMap(gray, width, height, factor, model.MinContrast);
            }

            public IEnumerable<ShapeMatch> Find(double angleStart, double angleEnd, double scaleMin, double scaleMax, int candidates)
            {
                // Coarse steps move the model's outer points by about one pixel of the reduced image.
                double coarseAngle = Math.Max(angleStep, 180 / Math.PI * factor / radius);
                double coarseScale = Math.Max(scaleStep, factor / radius);
                // About 80 of the points, in the reduced image's pixels.
                double[] coarseOffsets = Enumerable.Range(0, points.Length / 2).Where(i => i % Math.Max(1, points.Length / 2 / 80) == 0)
                    .SelectMany(i => new[] { points[2 * i] / factor, points[2 * i + 1] / factor }).ToArray();

                // The best coarse pose at each place of the reduced image.
                var found = new ShapeMatch[coarse.Width * coarse.Height];
                foreach (double angle in Steps(angleStart, angleEnd, coarseAngle))
                    foreach (double scale in Steps(scaleMin, scaleMax, coarseScale))
                    {
                        int[] offsets = Offsets(coarseOffsets, angle, scale);
                        for (int y = 0; y < coarse.Height; y++)
                            for (int x = 0; x < coarse.Width; x++)
                            {
                                double s = Score(coarse, offsets, x, y, 0.7 * minScore);
                                int i = y * coarse.Width + x;
                                if (s >= 0.7 * minScore && (found[i] == null || s > found[i].Score))
                                    found[i] = new ShapeMatch { Row = y * factor, Col = x * factor, Angle = angle, Scale = scale, Score = s };
                            }
                    }

                // The best coarse poses, one a place, refined at full resolution.
                var seeds = new List<ShapeMatch>();
                foreach (ShapeMatch match in found.Where(t => t != null).OrderByDescending(t => t.Score))
                {
                    if (seeds.Count >= candidates)
                        break;
                    if (seeds.All(t => Math.Abs(t.Row - match.Row) + Math.Abs(t.Col - match.Col) > radius / 2))
                        seeds.Add(match);
                }
                foreach (ShapeMatch seed in seeds)
                {
                    var best = new ShapeMatch { Model = model, Radius = radius, Score = -1 };
                    double bestStrength = 0;
                    foreach (double angle in Steps(Math.Max(angleStart, seed.Angle - coarseAngle), Math.Min(angleEnd, seed.Angle + coarseAngle), angleStep))
                        foreach (double scale in Steps(Math.Max(scaleMin, seed.Scale - coarseScale), Math.Min(scaleMax, seed.Scale + coarseScale), scaleStep))
                        {
                            int[] offsets = Offsets(points, angle, scale);
                            for (int y = (int)seed.Row - 2 * factor; y <= seed.Row + 2 * factor; y++)
                                for (int x = (int)seed.Col - 2 * factor; x <= seed.Col + 2 * factor; x++)
                                {
                                    double s = Score(fine, offsets, x, y, minScore);
                                    if (s < 0 || s < best.Score)
                                        continue;
                                    // Of the poses with the same share, the one whose points lie on the strongest edges.
                                    double strength = Strength(offsets, x, y);
                                    if (s > best.Score || strength > bestStrength)
                                    {
                                        best.Row = y; best.Col = x; best.Angle = angle; best.Scale = scale; best.Score = s;
                                        bestStrength = strength;
                                    }
                                }
                        }
                    yield return best;
                }
            }

            private static IEnumerable<double> Steps(double start, double end, double step)
            {
                int count = (int)Math.Floor((end - start) / step + 1e-9);
                for (int i = 0; i <= count; i++)
                    yield return start + i * step;
                if (end - (start + count * step) > 1e-9)
                    yield return end;
            }

            /// <summary>
            /// The model's points at a pose, as (column, row) offsets in the edge map.
            /// </summary>
            private static int[] Offsets(double[] relative, double angle, double scale)
            {
                var offsets = new int[relative.Length];
                for (int i = 0; i < relative.Length; i += 2)
                {
                    Point p = ShapeModel.Transform(relative[i], relative[i + 1], angle, scale);
                    offsets[i] = (int)Math.Round(p.X);
                    offsets[i + 1] = (int)Math.Round(p.Y);
                }
                return offsets;
            }

            private double Strength(int[] offsets, int x, int y)
            {
                double strength = 0;
                for (int k = 0; k < offsets.Length; k += 2)
                {
                    int px = x + offsets[k], py = y + offsets[k + 1];
                    if (px >= 0 && py >= 0 && px < fine.Width && py < fine.Height)
                        strength += fine.Magnitude[py * fine.Width + px];
                }
                return strength;
            }

            /// <summary>
            /// The share of points on an edge; -1 when the pose was given up early, always once it can no longer
            /// reach the wanted score, and sooner, by greediness, when its points so far fall short of it.
            /// </summary>
            private double Score(EdgeMap map, int[] offsets, int x, int y, double wanted)
            {
                int n = offsets.Length / 2, hits = 0;
                for (int k = 0; k < n; k++)
                {
                    int px = x + offsets[2 * k], py = y + offsets[2 * k + 1];
                    if (px >= 0 && py >= 0 && px < map.Width && py < map.Height && map.Edge[py * map.Width + px])
                        hits++;
                    int done = k + 1;
                    if (hits < (1 - greediness) * (wanted * n - (n - done)) + greediness * wanted * done - 1e-9)
                        return -1;
                }
                return (double)hits / n;
            }
        }

        /// <summary>
        /// Where the image, reduced by factor, has a gray-value gradient of at least minContrast, widened by a pixel.
        /// </summary>
        private sealed class EdgeMap
        {
            public readonly int Width, Height;
            public readonly bool[] Edge;
            public readonly double[] Magnitude;

            public EdgeMap(byte[] gray, int width, int height, int factor, int minContrast)
            {
                Width = width / factor;
                Height = height / factor;
                var image = new double[Width * Height];
                for (int y = 0; y < Height * factor; y++)
                    for (int x = 0; x < Width * factor; x++)
                        image[y / factor * Width + x / factor] += gray[y * width + x] / (double)(factor * factor);
                Gradient(image, Width, Height, true, out _, out _, out Magnitude);
                Edge = new bool[Width * Height];
                for (int i = 0; i < Edge.Length; i++)
                {
                    if (Magnitude[i] >= minContrast)
                    {
                        foreach (int k in Neighbours(i, Width, Height))
                            Edge[k] = true;
                        Edge[i] = true;
                    }
                }
            }
        }
    }
}
