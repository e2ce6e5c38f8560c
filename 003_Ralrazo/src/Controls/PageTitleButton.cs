/*
 * Drops clicks for a cooldown after each accepted click: OnClick raises the click, then a
 * background task waits out what remains of Constants.PageTitleClickDelay and sets the same flag
 * that IsClickEnabled exposes.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using Ralrazo.Common.Phone;

namespace Ralrazo.Controls
{
    public class PageTitleButton : Button
    {
        private bool allowClick;
        private DateTime clickTime;

        public PageTitleButton()
        {
            allowClick = true;
        }

        public bool IsClickEnabled
        {
            get
            {
                return allowClick;
            }
            set
            {
                allowClick = value;
            }
        }

        protected override void OnClick()
        {
            if (allowClick)
            {
                // The flag is cleared before the click is raised, so taps that arrive while
                // handlers run are ignored.
                allowClick = false;

                clickTime = DateTime.Now;
                
                base.OnClick();

                Task.Run(async () => 
                {
                    // Elapsed time is measured from clickTime, so time spent in handlers counts
                    // toward the cooldown: with a delay of 500 ms and handlers taking 200 ms, the
                    // task waits 300 ms.
                    var ellapsed = DateTime.Now.Subtract(clickTime);
                    if (Constants.PageTitleClickDelay > ellapsed)
                    {
                        var delay = Constants.PageTitleClickDelay - ellapsed;
                        await Task.Delay(delay);
                    }
                    allowClick = true;
                });
            }
        }
    }
}
