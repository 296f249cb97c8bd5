namespace FenraNex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    using Autodesk.Revit.DB;

    public static class MathUtils
    {
        public const float Epsilon = 1e-5f;

        private const double DegPI = 180.0;
        private const double DegPerRad = 57.2957795130823208767981548141052;
        private const double TrigonometricMaxVariation = 1e-1;
        private const double CosMaxValue = 1.0;
        private const double SinMaxValue = 1.0;
        private const double HalfPI = 1.5707963267948966;
        private const int _ParalelVectorsDotDistance = 1;
        private const char _DEGREESIGN = '°';
        public const double SIXTEENTHINCHINFEET = 0.005208333333333333;

        /// <summary>
        /// This returns the projection parameter of v on the line. A zero-length direction divides
        /// by zero and yields NaN or infinity.
        /// </summary>
        private static double CalcT(XYZ position, XYZ direction, XYZ v)
        {
            return ((v - position).DotProduct(direction) / LengthSquared(direction));
        }

        /// <summary>
        /// Vector dot product.
        /// </summary>
        /// <param name="vector1">First vector.</param>
        /// <param name="vector2">Second vector.</param>
        /// <returns>Result of dot product.</returns>
        public static double Dot(XYZ vector1, XYZ vector2)
        {
            return vector1.X * vector2.X +
                vector1.Y * vector2.Y +
                vector1.Z * vector2.Z;
        }

        /// <summary>
        /// Compares directions.
        /// </summary>
        /// <param name="direction1">First vector.</param>
        /// <param name="direction2">Second vector.</param>
        /// <returns>True if both are parallel.</returns>
        public static bool AreParallel(XYZ direction1, XYZ direction2)
        {
            // The absolute value makes opposite directions count as parallel too. Normalize on a
            // zero vector leaves a dot of 0, so a zero vector is never parallel to anything.
            if (Eq(Math.Abs(Dot(direction1.Normalize(), direction2.Normalize())), 1.0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines closest points of approach between the curves defined by position1 + s * direction1 and position2 + t * direction2.
        /// *** Draws a perpendicular line between 2 lines
        /// </summary>
        /// <param name="position1"></param>
        /// <param name="direction1"></param>
        /// <param name="position2"></param>
        /// <param name="direction2"></param>
        /// <param name="intersectPoint1"></param>
        /// <param name="intersectPoint2"></param>
        /// <returns></returns>
        public static bool ClosestPoints(XYZ position1, XYZ direction1, XYZ position2,
            XYZ direction2, out XYZ intersectPoint1, out XYZ intersectPoint2)
        {
            // These are preset so both out points hold the start positions whenever the parameter
            // solve fails on parallel input.
            intersectPoint1 = position1;
            intersectPoint2 = position2;
            double T1, T2;
            if (ClosestPoints(position1, direction1, position2, direction2, out T1, out T2))
            {
                intersectPoint1 = position1 + direction1 * T1;
                intersectPoint2 = position2 + direction2 * T2;
                return true;
            }

            return false;
        }

        public static bool ClosestPoints(XYZ position1, XYZ direction1, XYZ position2,
            XYZ direction2, out double T1, out double T2)
        {
            var a = LengthSquared(direction1);
            var b = (-direction1).DotProduct(direction2);
            var c = LengthSquared(direction2);
            // a, b and c are the 2x2 normal-equation coefficients, and determinant is the absolute
            // value of their determinant. A value at or below Epsilon means the directions are
            // parallel or one of them has zero length, so no unique pair of parameters exists.
            var determinant = Math.Abs(a * c - b * b);
            if (determinant > Epsilon)
            {
                var w = position1 - position2;
                var d = w.DotProduct(direction1);
                var e = (-w).DotProduct(direction2);
                // Cramer's rule. T1 scales direction1 from position1 and T2 scales direction2 from
                // position2. For example, the X axis from the origin and the Y axis from (0,0,1)
                // give a=1, b=0, c=1, d=0, e=0, so both T are 0 and the closest points are the two
                // origins.
                T1 = (b * e) - (c * d);
                T2 = (b * d) - (a * e);
                T1 = T1 / determinant;
                T2 = T2 / determinant;
                return true;
            }
            else
            {
                // A zero-length direction1 turns the first line into the point position1, so only
                // the second line's parameter is solved, by projecting onto it.
                if (Math.Abs(a) < Epsilon)
                {
                    // Beam is a single point.
                    T1 = 0.0;
                    T2 = CalcT(position2, direction2, position1);
                    return true;
                }

                if (Math.Abs(c) < Epsilon)
                {
                    // Beam is a single point.
                    T1 = CalcT(position1, direction1, position2);
                    T2 = 0.0;
                    return true;
                }
            }

            // Parallel lines with non-zero directions fall through to here. Callers receive NaN
            // and false, and the point overload then keeps the two start positions.
            T1 = T2 = double.NaN;
            return false;
        }

        /// <summary>
        /// The squared length of a vector.
        /// </summary>
        /// <returns>The length squared.</returns>
        public static double LengthSquared(XYZ vector)
        {
            return vector.X * vector.X +
                vector.Y * vector.Y +
                vector.Z * vector.Z;
        }

        /// <summary>
        /// Snaps point onto a ray defined by a start point and direction.
        /// </summary>
        /// <param name="snappingpoint">Point to snap.</param>
        /// <param name="startPoint">Start point.</param>
        /// <param name="direction">Ray direction.</param>
        /// <returns>Snapped point.</returns>
        public static XYZ SnapToRay(XYZ snappingpoint, XYZ startPoint, XYZ direction)
        {
            //(P-strtP).dir / dir.dir
            var point = snappingpoint - startPoint;
            var dot = MathUtils.Dot(direction, point);
            // The projection is scaled by the squared length, so direction need not be unit
            // length. A zero vector gives NaN coordinates.
            dot /= LengthSquared(direction);
            return startPoint + direction * dot;
        }

        /// <summary>
        /// Calculates the dot product of plane and four-dimensional vector: P.X * vector.X + P.Y * vector.Y + P.Z * vector.Z + P.D * vector.W
        /// </summary>
        /// <param name="plane">The plane.</param>
        /// <param name="value">The vector whose w coordinate is implicitly 1.0f.</param>
        /// <param name="result">Calculation result.</param>
        public static void PlaneDotCoordinate(Plane plane, ref XYZ value, out double result)
        {
            // The constant term D is minus the plane origin projected on the normal, so the result
            // is the signed distance from the plane.
            result = (plane.Normal.X * value.X) + (plane.Normal.Y * value.Y) + (plane.Normal.Z * value.Z) -
                     Dot(plane.Normal, plane.Origin);
        }

        /// <summary>
        /// Find Distance between a Point and Plane
        /// </summary>
        /// <param name="fromPoint">From Point</param>
        /// <param name="plane">Plane</param>
        /// <returns>Distacen from the point from Plane</returns>
        public static double DistanceToPlane(XYZ fromPoint, Plane plane)
        {
            double distance;
            PlaneDotCoordinate(plane, ref fromPoint, out distance);
            return distance;
        }

        /// <summary>
        /// Snap PoinT to Plane
        /// </summary>
        /// <param name="fromPoint">From Point</param>
        /// <param name="plane">Plane to Snap</param>
        /// <returns>Snapped Point</returns>
        public static XYZ SnapToPlane(XYZ fromPoint, Plane plane)
        {
            // This moves the point back along the normal by the value from DistanceToPlane, so it
            // assumes Normal is unit length.
            return (fromPoint - DistanceToPlane(fromPoint, plane) * plane.Normal);
        }

        /// <summary>
        /// Finds the distance between a point and a ray extending from another point in a direction
        /// </summary>
        /// <param name="point">Point</param>
        /// <param name="rayPoint">Ray Start Point</param>
        /// <param name="rayDirection">Ray Direction</param>
        /// <returns>The distance</returns>
        public static double DistanceToRay(XYZ point, XYZ rayPoint, XYZ rayDirection)
        {
            var p = SnapToRay(point, rayPoint, rayDirection);
            var d = point.DistanceTo(p);
            return d;
        }

        /// <summary>
        /// Determines if two rays are aligned with one another.
        /// </summary>
        /// <param name="position1">Position of first ray.</param>
        /// <param name="direction1">Direction of first ray.</param>
        /// <param name="position2">Position of second ray.</param>
        /// <param name="direction2">Direction of second ray.</param>
        /// <returns>True if aligned, false otherwise.</returns>
        public static bool AreAligned(XYZ position1, XYZ direction1, XYZ position2, XYZ direction2)
        {
            if (!AreParallel(direction1, direction2))
            {
                return false;
            }
            // Parallel lines are aligned only when the first position lies on the second line
            // within Epsilon, measured in model units.
            return Eq(MathUtils.DistanceToRay(position1, position2, direction2), 0.0);
        }

        /// <summary>
        /// Converts Feet to Meters
        /// </summary>
        /// <param name="feetVal">value to be converted</param>
        /// <returns>Feet converted to Meters</returns>
        public static double FeetToMeters(double feetVal)
        {
            return feetVal * 0.3048;
        }

        /// <summary>
        /// Converts Meters to Feet
        /// </summary>
        /// <param name="metersVal">value to be converted</param>
        /// <returns>Meters converted to Feet</returns>
        public static double MetersToFeet(double metersVal)
        {
            return metersVal / 0.3048;
        }

        /// <summary>
        /// The result is rounded to the given number of decimals, by default to whole millimetres.
        /// For example, 1 ft becomes 304.8 mm, which rounds to 305.
        /// </summary>
        public static double FeetToMillimeters(double feetVal, int decimals = 0)
        {
            return Math.Round(FeetToMeters(feetVal) * 1000, decimals);
        }

        /// <summary>
        /// Converts Feet to Meters for XYZ Value
        /// </summary>
        /// <param name="pPoint">Point to be converted</param>
        /// <returns>Converted Point</returns>
        public static XYZ FeetToMeters(XYZ pPoint)
        {
            return new XYZ(FeetToMeters(pPoint.X), FeetToMeters(pPoint.Y), FeetToMeters(pPoint.Z));
        }

        /// <summary>
        /// Converts Radians to Degrees
        /// </summary>
        /// <param name="radians"></param>
        /// <returns></returns>
        public static double RadToDeg(double radians)
        {
            return radians * DegPerRad;
        }

        /// <summary>
        /// Converts Degrees to Radians
        /// </summary>
        /// <param name="degrees"></param>
        /// <returns></returns>
        public static double DegToRad(double degrees)
        {
            return degrees / DegPerRad;
        }



        /// <summary>
        /// Finds Euler Values from a given Dircetion
        /// </summary>
        /// <param name="direction">The direction</param>
        /// <returns>Euler Values from the given </returns>
        /// <remarks>
        /// It is advisable to call NormalizeEulerDegrees before using this function.
        /// This method checks the 'edges' of planes to convert them into the orthogonal directions
        /// and avoids infinite values or negative zero.
        /// </remarks>
        public static XYZ EulerFromDirection(XYZ direction)
        {
            // Components near 0 or ±1 are snapped first, so Atan2 and Asin do not pick up tiny
            // noise or negative zero on axis-aligned directions.
            XYZ safedir = SafeDirection(direction);
            if (safedir.Normalize().IsAlmostEqualTo(XYZ.Zero))
            {
                return XYZ.Zero;
            }

            double euler1 = 0;
            double euler2 = 0;
            double euler3 = 0;

            // X axis in Atan2 is vertical in YZ plane.
            double xRad = SafeAsin(safedir.Z / safedir.GetLength());
            // Both angles are already finite at this point, so these guards only keep NaN or huge
            // values out of the result. The third component is always 0.
            if (Math.Abs(xRad) <= 1e10)
            {
                euler2 = RadToDeg(xRad);
            }
            // Y axis in Atan2 is horizontal in XY plane.
            double yRad = -Math.Atan2(safedir.X, safedir.Y);
            if (Math.Abs(yRad) <= 1e10)
            {
                euler1 = RadToDeg(yRad);
            }

            return new XYZ(euler1, euler2, euler3);
        }


        /// <summary>
        /// Calculates the Euler Values from a given Transform
        /// </summary>
        /// <param name="matrix">The Transform</param>
        /// <returns>Euler values from the given Transform</returns>
        /// <remarks>This is incomplete and currently doesn't account for situations where the z-axis vector is pointing due east.</remarks>
        /// 
        public static XYZ ExtractEuler(Transform matrix)
        {
            //heading, attitude, bank 

            double r11 = -Math.Atan2(matrix.BasisY.X, matrix.BasisY.Y);
            double heading = RadToDeg(r11);
            double attitude;
            double bank;
            double c3 = Math.Cos(r11);
            double s3 = Math.Sin(r11);
            double r22 = (matrix.BasisX.X * c3) + (matrix.BasisX.Y * s3);
            bank = RadToDeg(Math.Atan2((matrix.BasisZ.X * c3) + (matrix.BasisZ.Y * s3), r22));
            attitude = RadToDeg(SafeAsin(matrix.BasisY.Z));
            return new XYZ(heading, attitude, bank);
        }

        /// <summary>
        /// Inputs slightly beyond ±1 from rounding are clamped to ±π/2 rather than returning NaN.
        /// Anything beyond ±1.1 throws.
        /// </summary>
        public static double SafeAsin(double d)
        {
            if (d < -1.1 || d > 1.1)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (d <= -SinMaxValue)
            {
                return -HalfPI;
            }

            if (d >= SinMaxValue)
            {
                return HalfPI;
            }

            return Math.Asin(d);
        }

        /// <summary>
        /// This clamps the same way as SafeAsin: 1 or more gives 0, -1 or less gives π.
        /// </summary>
        public static double SafeAcos(double d)
        {
            if (d < -1.1 || d > 1.1)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (d >= CosMaxValue)
            {
                return 0.0;
            }

            if (d <= -CosMaxValue)
            {
                return Math.PI; // PI Radians
            }

            return Math.Acos(d);
        }

        /// <summary>
        /// Converts eulerDegrees to euler degrees based on the codes below
        /// </summary>
        /// <param name="eulerDegrees">The Euler Degreee</param>
        /// <remarks>
        /// Normalises rotations so that it does not flip 180, 180, 180 and become 0, 0, 0
        /// </remarks>
        public static void NormalizeEulerDegrees(ref XYZ eulerDegrees)
        {
            double heading = Normalize(eulerDegrees.X);
            double attitude = Normalize(eulerDegrees.Y);
            double bank = Normalize(eulerDegrees.Z);

            // Very specific normalization of two degrees of freedom simultaneously.
            if (GreaterThan(attitude, 90.0))
            {
                // If going beyond +90 degrees, we can represent this same matrix by performing a flip 
                // over the XY plane, which is equal to rotating by 180 degrees about Z.
                attitude = DegPI - attitude;
                heading += DegPI;
                bank += DegPI;
            }
            else if (LessThan(attitude, -90.0))
            {
                // If going below -90 degrees, it is the same as going over the top by 180 degrees + extra amount.
                attitude = -DegPI - attitude;
                heading += DegPI;
                bank += DegPI;
            }
            else if (Eq(Math.Abs(attitude), 90.0) && GreaterThan(Math.Abs(heading), 90.0) &&
                     GreaterThan(Math.Abs(bank), 90.0))
            {
                // If exactly 90 degrees up or down (singularity), then make heading reset to zero and 
                // rotate tbe same amount in bank instead.
                heading += DegPI;
                bank += DegPI;
            }

            // Now normalize them.
            heading = Normalize(heading);
            bank = Normalize(bank);
            eulerDegrees = new XYZ(heading, attitude, bank);
        }

        /// <summary>
        /// Maps to the range (-180, 180], with tolerance Epsilon at the ends. For example, 540
        /// becomes 180 and -180 becomes 180. NaN becomes 0.
        /// </summary>
        public static double Normalize(double degrees)
        {
            if (double.IsNaN(degrees))
            {
                return 0.0;
            }
            while (GreaterThan(degrees, DegPI))
            {
                degrees -= 360.0;
            }

            while (!double.IsNaN(degrees) && LessOrEq(degrees, -DegPI))
            {
                degrees += 360.0;
            }

            return degrees;
        }

        #region Equality Helpers

        /// <summary>
        /// Every comparison helper below treats values within Epsilon (1e-5) as equal, so LessThan
        /// and GreaterThan exclude that band.
        /// </summary>
        public static bool Eq(double first, double second)
        {
            return Math.Abs(first - second) < Epsilon;
        }

        public static bool LessThan(double first, double second)
        {
            return !Eq(first, second) && first < second;
        }

        public static bool LessOrEq(double first, double second)
        {
            return Eq(first, second) || first < second;
        }

        public static bool GreaterThan(double first, double second)
        {
            return !LessOrEq(first, second);
        }

        public static bool GreaterOrEq(double first, double second)
        {
            return !LessThan(first, second);
        }

        #endregion

        #region XYZ Comparer

        /// <summary>
        /// Every hash is 0, so hashed collections fall back to pairwise AreParallel checks.
        /// Parallelism is not transitive under the tolerance, so grouping can depend on insertion
        /// order.
        /// </summary>
        public struct XYZDirectionComparer : IEqualityComparer<XYZ>
        {
            public bool Equals(XYZ x, XYZ y)
            {
                return MathUtils.AreParallel(x, y);
            }

            public int GetHashCode(XYZ obj)
            {
                return (0);
            }
        }

        #endregion

        /// <summary>
        /// Gets a transform from a position and direction to another position and direction.
        /// </summary>
        /// <param name="fromPosition">Original position.</param>
        /// <param name="fromDirection">Orignal direction.</param>
        /// <param name="toPosition">Destination position.</param>
        /// <param name="toDirection">Destination direction.</param>
        /// <returns>Transform from the original to the final position.</returns>
        public static Transform GetTransformFromToPositionDirection(XYZ fromPosition, XYZ fromDirection,
                                                                    XYZ toPosition, XYZ toDirection)
        {
            var rotation = Transform.Identity;

            var angle = fromDirection.AngleTo(toDirection);
            if (Eq(angle, 0))
            {
                rotation = Transform.Identity;
            }
            else
            {
                // When the directions are opposite their cross product is zero, so the 180° turn
                // is made about an axis perpendicular to them: their cross product with Z, or with
                // X when they lie along Z.
                rotation = Transform.CreateRotation(Eq(angle, Math.PI) ? fromDirection.CrossProduct(AreParallel(fromDirection, XYZ.BasisZ) ? XYZ.BasisX : XYZ.BasisZ) : fromDirection.CrossProduct(toDirection), angle);
            }
            // The translation takes the rotated fromPosition to toPosition.
            rotation.Origin = toPosition - rotation.OfPoint(fromPosition);
            return rotation;
        }

        /// <summary>
        /// Unit conversion
        /// </summary>
        public static class UnitConversion
        {
            public static string[] lstFootUnits = new[] { "foots", "foot", "feets", "feet", "ft", "f", "'" };
            public static string sFootUnit = "ft";
            public static string[] lstInchUnits = new[] { "inches", "inchs", "inch", "in", "i", "\"" };
            public static string sInchUnit = "in";
            public static string[] lstCentimeterUnits = new[] { "centimeters", "centimeter", "centimetres", "centimetre", "cms", "cm", "c" };
            public static string sCentimeterUnit = "cm";

            public static string ConvertSize(string sHeight, out double? cmvalue)
            {
                cmvalue = null;
                if (!string.IsNullOrEmpty(sHeight))
                {
                    sHeight = CleanHeight(sHeight);

                    //Foot
                    if (sHeight.Contains(sFootUnit))
                    {
                        sHeight = sHeight.Replace(sFootUnit, "|");
                        sHeight = sHeight.Replace(sInchUnit, "|");
                        string[] array = sHeight.Split('|');
                        double? ft = null;
                        double? inch = null;
                        double nFloatValue;
                        double nIntValue;
                        // "5 ft 6 in" cleans to "5 | 6 |" and splits into three parts, so the feet
                        // come from part 0 and the inches from part 1. This gives 5.5 ft, which is
                        // 167.64 cm.
                        if (array.Length >= 2)
                        {
                            string sFt = array[0].Trim();
                            if (sFt.Contains('/'))
                            {
                                if (!ConvertDecimals(ref sFt))
                                {
                                    return ("");
                                }
                            }
                            if (double.TryParse(sFt, out nFloatValue))
                            {
                                ft = nFloatValue;
                            }
                        }
                        if (array.Length >= 3)
                        {
                            string sInch = array[1].Trim();
                            if (sInch.Contains('/'))
                            {
                                if (!ConvertDecimals(ref sInch))
                                {
                                    return ("");
                                }
                            }
                            if (double.TryParse(sInch, out nIntValue))
                            {
                                inch = nIntValue;
                            }
                        }
                        double nHeight;
                        // More than 12 inches makes CalculateFt return null, and FtToCm then
                        // yields 0 cm rather than an error.
                        Nullable<double> ft1 = CalculateFt(ft.GetValueOrDefault(), inch.GetValueOrDefault());
                        nHeight = MathUtils.UnitConversion.FtToCm(ft1);
                        cmvalue = nHeight;
                        sHeight = nHeight + " " + sCentimeterUnit;
                    }

                    //Inch
                    else if (sHeight.Contains(sInchUnit))
                    {
                        sHeight = sHeight.Replace(sInchUnit, "|");
                        string[] array = sHeight.Split('|');
                        // With no text after the unit token the split still gives two parts, so
                        // this branch fails only when the unit token is absent.
                        if (array.Length < 2)
                        {
                            return ("");
                        }
                        string sInch = array[0].Trim();
                        if (sInch.Contains('/'))
                        {
                            if (!ConvertDecimals(ref sInch))
                            {
                                return ("");
                            }
                        }
                        double? inch = null;
                        double nIntValue;
                        if (double.TryParse(sInch, out nIntValue))
                        {
                            inch = nIntValue;
                        }
                        double nHeight;
                        Nullable<double> ft = CalculateFt(0, inch.GetValueOrDefault());
                        nHeight = MathUtils.UnitConversion.FtToCm(ft);
                        cmvalue = nHeight;
                        sHeight = nHeight + " " + sCentimeterUnit;
                    }

                    //Centimeter
                    else if (sHeight.Contains(sCentimeterUnit))
                    {
                        sHeight = sHeight.Replace(sCentimeterUnit, "|");
                        string[] array = sHeight.Split('|');
                        double? cm = null;
                        double nFloatValue;
                        if (array.Length >= 2)
                        {
                            if (double.TryParse(array[0].Trim(), out nFloatValue))
                            {
                                cm = nFloatValue;
                            }
                        }
                        Nullable<int> ft, inch;
                        // The parts are truncated, not rounded. For example, 170 cm is 5.577 ft,
                        // which gives 5 ft and 6 in.
                        if (CmToFt(cm, out ft, out inch))
                        {
                            sHeight = ft.HasValue ? ft + " " + sFootUnit : "";
                            sHeight += inch.HasValue ? " " + inch + " " + sInchUnit : "";
                            sHeight = sHeight.Trim();
                        }
                        else
                        {
                            sHeight = "";
                        }
                    }
                    else
                    {
                        sHeight = "";
                    }
                }
                else
                {
                    sHeight = "";
                }
                return sHeight;
            }

            private static bool ConvertDecimals(ref string sNumber)
            {
                // The returned string is discarded, so " / " with spaces is left in place. The
                // trim on each side of the split covers that case.
                sNumber.Replace(" / ", "/");
                string[] array = sNumber.Split('/');
                if (array.Length == 2)
                {
                    string sNominator = array[0].Trim();
                    string sDenominator = array[1].Trim();
                    double nWholeNumber = 0;
                    // A leading whole number separated by a space is added on. For example, "1
                    // 1/2" gives 1 + 1/2 = 1.5.
                    string[] sNomArray = sNominator.Split(' ');
                    if (sNomArray.Length == 2)
                    {
                        if (!double.TryParse(sNomArray[0], out nWholeNumber))
                        {
                            return false;
                        }
                        sNominator = sNomArray[1];
                    }
                    double nNominator;
                    if (!double.TryParse(sNominator, out nNominator))
                    {
                        return false;
                    }
                    double nDenominator;
                    if (!double.TryParse(sDenominator, out nDenominator))
                    {
                        return false;
                    }
                    // A zero denominator produces infinity or NaN text, not a failure.
                    var dReturn = nWholeNumber + (nNominator / nDenominator);
                    sNumber = dReturn.ToString();
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public static double? CalculateFt(double dFt, double dInch)
            {
                double? dVal = null;
                // Inch counts above 12 are rejected with null. Exactly 12 is accepted as a full
                // foot.
                if (dInch <= 12)
                {
                    dVal = dFt + (dInch / 12);
                }
                return dVal;
            }

            /// <summary>
            /// convert foot to cm
            /// </summary>
            /// <param name="dFt"></param>
            /// <returns></returns>
            public static double FtToCm(double? dFt)
            {
                if (!dFt.HasValue)
                {
                    return 0;
                }
                return dFt.Value * 30.48;
            }

            /// <summary>
            /// convert cm to foot and inch
            /// </summary>
            /// <param name="dCm"></param>
            /// <param name="iFt"></param>
            /// <param name="iInch"></param>
            /// <returns></returns>
            public static bool CmToFt(double? dCm, out int? iFt, out int? iInch)
            {
                if (!dCm.HasValue)
                {
                    iFt = iInch = null;
                    return false;
                }
                double ft = dCm.Value / 30.48;
                double inch = ft - Math.Floor(ft);
                ft = Math.Floor(ft);
                inch *= 12;
                iFt = (int)ft;
                iInch = (int)inch;
                return true;
            }

            private static string CleanUnit(string sOriginal, string[] lstReplaceUnits, string sReplaceWithUnit)
            {
                StringBuilder sbRegex = new StringBuilder();
                foreach (string sItem in lstReplaceUnits)
                {
                    if (sbRegex.Length > 0)
                    {
                        sbRegex.Append("|");
                    }
                    sbRegex.Append(sItem);
                }
                // Units must stand alone between whitespace or the string ends, which is why
                // numbers are separated from letters first. The quote marks have no regex meaning,
                // so they match literally.
                sbRegex.Insert(0, @"(^|\s)(");
                sbRegex.Append(@")(\s|$)");
                Regex regex = new Regex(sbRegex.ToString(), RegexOptions.IgnoreCase);
                // Including the boundaries in the match consumes the surrounding whitespace, so
                // the replacement can join the unit to its neighbours. The second SeperateNumbers
                // pass splits them again.
                sOriginal = regex.Replace(sOriginal, sReplaceWithUnit);
                return sOriginal;
            }

            private static bool StringHasNumbers(string sText)
            {
                Regex isNumber = new Regex(@"[0-9]+");
                return isNumber.IsMatch(sText);
            }

            private static string ReduceSpaces(string sText)
            {
                while (sText.Contains("  "))
                {
                    sText = sText.Replace("  ", " ");
                }
                return sText;
            }

            private static string SeperateNumbers(string sText)
            {
                bool isLastNum = false;
                if (!string.IsNullOrEmpty(sText))
                {
                    for (int i = 0; i < sText.Length; i++)
                    {
                        // A dot counts as numeric only when a digit follows it, so "5.5" stays
                        // together and a trailing "." is split off as a separator.
                        bool isCurrentNum = (sText[i] >= '0' && sText[i] <= '9') || (sText[i] == '.' && (i < sText.Length - 1 && sText[i + 1] >= '0' && sText[i + 1] <= '9'));
                        if (i > 0)
                        {
                            if (isCurrentNum != isLastNum)
                            {
                                sText = sText.Insert(i, " ");
                                i++;
                            }
                        }
                        isLastNum = isCurrentNum;
                    }
                }
                return sText;
            }

            public static string CleanHeight(string sHeight)
            {
                // Text without any digit is cleared, so ConvertSize then returns an empty string.
                if (StringHasNumbers(sHeight))
                {
                    sHeight = SeperateNumbers(sHeight);
                    sHeight = CleanUnit(sHeight, lstFootUnits, sFootUnit);
                    sHeight = CleanUnit(sHeight, lstInchUnits, sInchUnit);
                    sHeight = CleanUnit(sHeight, lstCentimeterUnits, sCentimeterUnit);
                    sHeight = SeperateNumbers(sHeight);
                    sHeight = ReduceSpaces(sHeight);
                }
                else
                {
                    sHeight = "";
                }
                return sHeight;
            }
        }

        private static XYZ SafeDirection(XYZ direction)
        {
            // Normalizing, snapping and rescaling by the original length keeps the magnitude, so
            // only near-axis components are rounded, to 5 decimals.
            double length = direction.GetLength();
            var reduced = direction.Normalize();

            if (Eq(reduced.X, 0.0) || Eq(Math.Abs(reduced.X), 1))
            {
                reduced = new XYZ(Math.Round(reduced.X, 5), reduced.Y, reduced.Z);
            }
            if (Eq(reduced.Y, 0.0) || Eq(Math.Abs(reduced.Y), 1))
            {
                reduced = new XYZ(reduced.X, Math.Round(reduced.Y, 5), reduced.Z);
            }
            if (Eq(reduced.Z, 0.0) || Eq(Math.Abs(reduced.Z), 1))
            {
                reduced = new XYZ(reduced.X, reduced.Y, Math.Round(reduced.Z, 5));
            }
            reduced *= length;
            return reduced;
        }
    }
}
