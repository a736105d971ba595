/*
 * Builds fixed tables of numeric values paired with display labels for settings sliders: snap
 * radius, stationing tolerance, display brightness and WLAN channel. The snap radius and
 * stationing tables each come in seven unit variants, held in arrays whose position must match the
 * integer value of the user's UnitDistance setting. Values are meters throughout: the metric
 * tables pair 0.01 with "1cm", and the imperial tables convert their labelled amounts through
 * CUnitConverter. GetSnapRadius reads two settings in turn, UnitDistance to pick a table and
 * SnapRadius to pick an entry in it. The constructor builds every table once and the readonly
 * fields keep them.
 */
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.Core.Configuration;

namespace CyleNor.Application.Common {
    public class CCommonSliderValues {

        /// <summary>
        /// Seven collections in the order metric, international, millimeter, feet, inch, feet-inch,
        /// yard; a UnitDistance value outside 0 to 6 throws IndexOutOfRangeException in
        /// GetSnapCollection.
        /// </summary>
        readonly CTaggedValueCollection[] _SnapRadiuses;
        /// <summary>
        /// Same seven-unit order as _SnapRadiuses, read through GetStationingToleranceCollection.
        /// </summary>
        readonly CTaggedValueCollection[] _StationingTolerances;
        /// <summary>
        /// Levels 4 to 10, each with an empty label, so any text shown for them must come from
        /// elsewhere.
        /// </summary>
        readonly CTaggedValueCollection _DisplayBrightnesses;
        /// <summary>
        /// Channels 1 to 11, labelled with their own number as text.
        /// </summary>
        readonly CTaggedValueCollection _WlanChannels;

        /// <summary>
        /// constructor
        /// </summary>
        public CCommonSliderValues() {

            // Value i pairs with label i, so both arrays must keep the same length and order; 0.01
            // with "1cm" shows the values are meters.
            CTaggedValueCollection m_SnapRadiusesMetric = new CTaggedValueCollection(
                new double[] {
                    0.0, 0.01, 0.05, 0.1, 0.2
                },
                new object[] {
                    "0cm", "1cm", "5cm", "10cm", "20cm"
                });

            // Identical to the metric table, but kept as its own entry so each unit keeps its
            // array position.
            CTaggedValueCollection m_SnapRadiusesInternational = new CTaggedValueCollection(
                new double[] {
                    0.0, 0.01, 0.05, 0.1, 0.2
                },
            new object[] {
                "0cm", "1cm", "5cm", "10cm", "20cm"
            });

            // Same meter values as the metric table, relabelled in millimeters; the trailing comma
            // adds no element.
            CTaggedValueCollection m_SnapRadiusesMilliMeter = new CTaggedValueCollection(
                new double[] {
                    0.0, 0.01, 0.05, 0.1, 0.2
                },
                new object[] {
                    "0mm", "10mm", "50mm", "100mm", "200mm",
                });


            // Labels are in feet and values are converted to meters, so the stored radius is
            // always in the same unit whatever the display unit.
            CTaggedValueCollection m_SnapRadiusesFt = new CTaggedValueCollection(
                new double[] {
                    0.0,
                    CUnitConverter.FtToMeter(0.05),
                    CUnitConverter.FtToMeter(0.15),
                    CUnitConverter.FtToMeter(0.3),
                    CUnitConverter.FtToMeter(0.6)
                },
                new object[] {
                    "0ft", "0.05ft", "0.15ft", "0.3ft", "0.6ft"
                });

            // The feet fractions match the inch labels: 1/24 ft is half an inch, 1/6 ft is 2 in,
            // 1/3 ft is 4 in and 2/3 ft is 8 in.
            CTaggedValueCollection m_SnapRadiusesInch = new CTaggedValueCollection(
                new double[] {
                    0.0,
                    CUnitConverter.FtToMeter(1.0/24.0),
                    CUnitConverter.FtToMeter(1.0/6.0),
                    CUnitConverter.FtToMeter(1.0/3.0),
                    CUnitConverter.FtToMeter(2.0/3.0)
                },
                new object[] {
                    "0\"", "0\"1/2", "2\"", "4\"", "8\""
                });

            // Same meter values as the inch table, labelled in feet-and-inches form.
            CTaggedValueCollection m_SnapRadiusesFtInch = new CTaggedValueCollection(
                new double[] {
                    0.0,
                    CUnitConverter.FtToMeter(1.0/24.0),
                    CUnitConverter.FtToMeter(1.0/6.0),
                    CUnitConverter.FtToMeter(1.0/3.0),
                    CUnitConverter.FtToMeter(2.0/3.0)
                },
                new object[] {
                    "0'0\"", "0'0\"1/2", "0'2\"", "0'4\"", "0'8\""
                });

            // Yard labels converted to meters; the trailing comma after the last value adds no
            // element.
            CTaggedValueCollection m_SnapRadiusesYd = new CTaggedValueCollection(
                new double[] {
                    0.0,
                    CUnitConverter.YdToMeter(0.02),
                    CUnitConverter.YdToMeter(0.05),
                    CUnitConverter.YdToMeter(0.1),
                    CUnitConverter.YdToMeter(0.2),
                },
                new object[] {
                    "0yd", "0.02yd", "0.05yd", "0.1yd", "0.2yd"
                });

            // The position of each collection here is what a UnitDistance value selects, so
            // reordering this list changes which unit every user sees.
            _SnapRadiuses = new CTaggedValueCollection[] {
                m_SnapRadiusesMetric, m_SnapRadiusesInternational, m_SnapRadiusesMilliMeter,
                m_SnapRadiusesFt, m_SnapRadiusesInch, m_SnapRadiusesFtInch, m_SnapRadiusesYd
            };

            // Unlike snap radius, no tolerance table has a zero entry; the smallest metric step is
            // 0.005 m, shown as 0.5 cm.
            CTaggedValueCollection m_StationingTolerancesMetric = new CTaggedValueCollection(
                new double[] {
                    0.005, 0.01, 0.02, 0.05, 0.1
                },
                new object[] {
                    "0.5cm", "1cm", "2cm", "5cm", "10cm"
                });

            CTaggedValueCollection m_StationingTolerancesInternational = new CTaggedValueCollection(
                new double[] {
                    0.005, 0.01, 0.02, 0.05, 0.1
                },
                new object[] {
                    "0.5cm", "1cm", "2cm", "5cm", "10cm"
                });

            CTaggedValueCollection m_StationingTolerancesMilliMeter = new CTaggedValueCollection(
                new double[] {
                    0.005, 0.01, 0.02, 0.05, 0.1
                },
                new object[] {
                    "5mm", "10mm", "20mm", "50mm", "100mm"
                });


            CTaggedValueCollection m_StationingTolerancesFt = new CTaggedValueCollection(
                new double[] {
                    CUnitConverter.FtToMeter(0.020),
                    CUnitConverter.FtToMeter(0.05),
                    CUnitConverter.FtToMeter(0.1),
                    CUnitConverter.FtToMeter(0.2),
                    CUnitConverter.FtToMeter(0.4)
                },
                new object[] {
                    "0.02ft", "0.05ft", "0.1ft", "0.2ft", "0.4ft"
                });

            // Inch tolerances convert inches directly, where the inch snap table goes through feet
            // fractions.
            CTaggedValueCollection m_StationingTolerancesInch = new CTaggedValueCollection(
                new double[] {
                    CUnitConverter.InToMeter(0.25),
                    CUnitConverter.InToMeter(0.50),
                    CUnitConverter.InToMeter(1.0),
                    CUnitConverter.InToMeter(2.0),
                    CUnitConverter.InToMeter(4.0)
                },
                new object[] {
                    "0\"1/4", "0\"1/2", "1\"", "2\"", "4\""
                });

                // Same meter values as the inch tolerance table, labelled in feet-and-inches form.
                CTaggedValueCollection m_StationingTolerancesFtInch = new CTaggedValueCollection(
                new double[] {
                    CUnitConverter.InToMeter(0.25),
                    CUnitConverter.InToMeter(0.50),
                    CUnitConverter.InToMeter(1.0),
                    CUnitConverter.InToMeter(2.0),
                    CUnitConverter.InToMeter(4.0)
                },
                new object[] {
                    "0'0\"1/4", "0'0\"1/2", "0'1\"", "0'2\"", "0'4\""
                });

            CTaggedValueCollection m_StationingTolerancesYd = new CTaggedValueCollection(
                new double[] {
                    CUnitConverter.YdToMeter(0.005),
                    CUnitConverter.YdToMeter(0.01),
                    CUnitConverter.YdToMeter(0.02),
                    CUnitConverter.YdToMeter(0.05),
                    CUnitConverter.YdToMeter(0.1)
                },
                new object[] {
                    "0.005yd", "0.01yd", "0.02yd", "0.05yd", "0.1yd"
                });

            // Built in the same unit order as _SnapRadiuses, so one UnitDistance index serves both
            // arrays.
            _StationingTolerances = new CTaggedValueCollection[] { 
                m_StationingTolerancesMetric, m_StationingTolerancesInternational, m_StationingTolerancesMilliMeter,
                m_StationingTolerancesFt, m_StationingTolerancesInch, m_StationingTolerancesFtInch, m_StationingTolerancesYd
            };

            // All seven labels are empty strings.
            _DisplayBrightnesses = new CTaggedValueCollection(
                new double[] {
                    4, 5, 6, 7, 8, 9, 10
                },
                new object[] {
                    "", "", "", "", "", "", ""
                });

            _WlanChannels = new CTaggedValueCollection(
                new double[] {
                 1,2,3,4,5,6,7,8,9,10,11
                },
                new object[] {
                    "1","2","3","4","5","6","7","8","9","10","11"
                });
         }

        public CTaggedValueCollection GetSnapCollection() {

            // The unit enum is cast to int and used as an array position, so the enum order must
            // match the order in _SnapRadiuses.
            return _SnapRadiuses[(int)CConfiguration.Instance.UserSettings.UnitDistance];
        }

        public double GetSnapRadius() {

            CTaggedValueCollection t_WCollection = this.GetSnapCollection();
            // SnapRadius is a position in the selected table, not a distance; each table has five
            // entries, so valid values are 0 to 4. For example, UnitDistance 3 (feet) with
            // SnapRadius 2 returns FtToMeter(0.15).
            int t_Index = (int)CConfiguration.Instance.UserSettings.SnapRadius;
            return t_WCollection.TaggedValues[t_Index].Value;
        }

        public CTaggedValueCollection GetStationingToleranceCollection() {

            // Picks the tolerance table for the current distance unit in the same way as
            // GetSnapCollection.
            return _StationingTolerances[(int)CConfiguration.Instance.UserSettings.UnitDistance];
        }
        /// <summary>
        /// Returns the same shared instance on every call, so a caller that changes it affects all
        /// later callers.
        /// </summary>
        public CTaggedValueCollection GetDisplayBrighntesses() {

            return _DisplayBrightnesses;
        }

        public CTaggedValueCollection GetWlanChannels() {

            return _WlanChannels;
        }
    }
}
