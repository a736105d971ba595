/*
 * The view of the AREAVOL application: the DISTO view (plot box and status ruler) with the
 * AREAVOL controller behind it, which shows the areas and volumes in the plot and offers the
 * area, height and mode tools. Everything else is the DISTO view's.
 */
using CyleNor.Application.Disto.UserInterface;

namespace CyleNor.Application.AreaVol.UserInterface
{
    /// <summary>
    /// Class CAreaVolAppViewND implements the user interface of the measurement application AREAVOL.
    /// </summary>
    public class CAreaVolAppViewND : CDistoAppViewND
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public CAreaVolAppViewND()
        {
        }

        /// <summary>
        /// create the view's controller
        /// </summary>
        public override void CreateController()
        {
            _Controller = new CAreaVolController();
        }
    }
}
