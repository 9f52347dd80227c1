/*
 * Collects the fields of an order (instrument, volume, price type, price, price offset and
 * timeout) and reports changes through three public callback delegates. Init sets up the code
 * combo box, picks the initial price type and hooks the price box's text change. The price type
 * selection decides which price boxes are enabled and which value ValidPrice returns. UpdateMarket
 * supplies the daily limits and the last price, and OnChangedCode resets them whenever the
 * instrument changes. The stepper handlers keep volume within zero and the instrument's maximum,
 * and keep price within the stored limits.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;
using zaldenex.crystal.cmpt;
using zaldenex.crystal.window;

namespace zaldenex.crystal.panel
{
    public partial class OrderInputPanel 
    {
        /// <summary>
        /// Instrument last accepted from the code combo box. Only OnChangedCode assigns it, and
        /// InstrumentData compares its code with the combo text.
        /// </summary>
        private UIInstrumentData m_currCode;
        private OrderPriceType m_priceType ;//报单类型（委托价/对手价/市价）
        /// <summary>
        /// Daily limits from the latest UpdateMarket. Zero means no market data has arrived since
        /// the last instrument change, and the price steppers do nothing while the upper limit is
        /// zero.
        /// </summary>
        private double m_upperLimitPrice ;
        private double m_lowerLimitPrice;

        public Action<UIInstrumentData> OnInstrumentChanged;    //合约改变回调
        public Action<OrderPriceType> OnPriceTypeChanged;       //报单类型改变回调
        /// <summary>
        /// Raised by the price box's text handler that Init installs, with the current price type
        /// and the parsed text.
        /// </summary>
        public Action<OrderPriceType, double> OnPriceValueChanged;

        public OrderInputPanel()
        {
            InitializeComponent();

            // Passing true for handledEventsToo lets these handlers run even when the control has
            // already marked the click or focus loss as handled.
            tbVolume.AddHandler(Control.MouseLeftButtonDownEvent, new MouseButtonEventHandler(VolumeTextBoxMouseLeftButtonDown), true);
            tbVolume.AddHandler(Control.LostFocusEvent,           new RoutedEventHandler(VolumeTextBoxLostFocus), true);

            // Each quick-pick button sets the volume to its own caption. Button handles mouse-down
            // itself, so the handler is registered for handled events too.
            Btn1.AddHandler(Button.MouseLeftButtonDownEvent, new MouseButtonEventHandler(NumButton_Click), true);
            Btn2.AddHandler(Button.MouseLeftButtonDownEvent, new MouseButtonEventHandler(NumButton_Click), true);
            Btn3.AddHandler(Button.MouseLeftButtonDownEvent, new MouseButtonEventHandler(NumButton_Click), true);
            Btn4.AddHandler(Button.MouseLeftButtonDownEvent, new MouseButtonEventHandler(NumButton_Click), true);
            Btn5.AddHandler(Button.MouseLeftButtonDownEvent, new MouseButtonEventHandler(NumButton_Click), true);
            Btn6.AddHandler(Button.MouseLeftButtonDownEvent, new MouseButtonEventHandler(NumButton_Click), true);
            Btn7.AddHandler(Button.MouseLeftButtonDownEvent, new MouseButtonEventHandler(NumButton_Click), true);
            Btn8.AddHandler(Button.MouseLeftButtonDownEvent, new MouseButtonEventHandler(NumButton_Click), true);
        }

        private void VolumeTextBoxMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // The popup stays open until the volume box loses focus.
            pop2.IsOpen = true;
        }

        private void VolumeTextBoxLostFocus(Object sender, RoutedEventArgs e)
        {
            pop2.IsOpen = false;
        }

        private void NumButton_Click(Object sender, MouseButtonEventArgs e)
        {
            var btn = sender as Button;
            // The caption must be an integer, or int.Parse throws.
            tbVolume.Value = int.Parse(btn.Content.ToString());
        }

        /// <summary>
        /// Call once after construction. Selecting index 1 changes the selection from none, which
        /// sets the starting price type through the price type combo's selection handler.
        /// </summary>
        public void Init()
        {
            codesComboBox.Init();

            priceTypeComboBox.SelectedIndex = 1;
            // Text that is not a number makes double.Parse throw, and the empty catch drops it. An
            // empty or half-typed price therefore raises no callback.
            tbPrice.TextChanged = value =>
            {
                try
                {
                    if (OnPriceValueChanged != null)
                    {
                        OnPriceValueChanged(m_priceType, double.Parse(value));
                    }
                }catch (Exception){}
            };
        }

        public String InstrumentText
        {
            get { return codesComboBox.Text; } 
        }

        /// <summary>
        /// Returns null when the combo text no longer equals the accepted instrument's code, for
        /// example when the user edits the text without choosing an entry. Callers never get an
        /// instrument that disagrees with what is shown.
        /// </summary>
        public UIInstrumentData InstrumentData
        {
            get
            {
                if (m_currCode != null)
                {
                    if (InstrumentText != m_currCode.code) return null;
                    
                    return m_currCode;
                }
                return null;
            }
            // Goes straight through OnChangedCode, so the limits and price reset and listeners are
            // told even if the combo's selection handler returns early.
            set
            {
                codesComboBox.Instrument = value;
                OnChangedCode();
            }
        }

        public Double Volume
        {
            // An empty volume box reads as 0.
            get { return tbVolume.Value.GetValueOrDefault(); }
            set { tbVolume.Value = value; }
        }

        public OrderPriceType PriceType
        {
            get { return m_priceType; }
            // Selects the item whose Tag parses to the enum's integer. If no item matches, neither
            // the selection nor m_priceType changes.
            set
            {
                foreach (ComboBoxItem item in priceTypeComboBox.Items)
                {
                    if (int.Parse(item.Tag.ToString()) == (int)value)
                    {
                        priceTypeComboBox.SelectedItem = item;
                        m_priceType = value;
                        return;
                    }
                }
            }
        }

        public Double Price
        {
            // Reads 0 for every type except LIMIT_PRICE. The same 0 appears when the box is empty,
            // which UpdateMarket relies on.
            get { return m_priceType == OrderPriceType.LIMIT_PRICE ? tbPrice.Value.GetValueOrDefault() : 0.0; }
            set { tbPrice.Value = value; }
        }

        public Double AppendPrice
        {
            get { return AppendPriceTB.Value.GetValueOrDefault(); }
            set { AppendPriceTB.Value = value; }
        }

        public Double PriceUnit
        {
            // The offset counted in price ticks, e.g. an offset of 3 with a tick of 0.2 gives 0.6.
            // It reads 0 until an instrument is chosen.
            get { return  m_currCode==null?0.0:AppendPrice*m_currCode.priceTick; }
        }

        public Double ValidPrice
        {
            // Limit orders use the typed price. All other types use the offset, which is 0 for
            // ANY_PRICE because that type clears it.
            get { return m_priceType == OrderPriceType.LIMIT_PRICE ? Price : AppendPrice; }
        }

        public int Timeout
        {
            // Throws if the timeout box does not hold an integer.
            get { return int.Parse(tbTimeout.Text.Trim()); }
            set { tbTimeout.Text = value.ToString(); }
        }


        /// <summary>
        /// Stores the limits for the price steppers. Under LAST_PRICE the price box follows every
        /// update. Under LIMIT_PRICE it is filled only while it reads 0, so a typed price is never
        /// overwritten.
        /// </summary>
        public void UpdateMarket(UIMarketData market)
        {
            m_upperLimitPrice = market.UpperLimitPrice;
            m_lowerLimitPrice = market.LowerLimitPrice;

            if (m_priceType == OrderPriceType.LAST_PRICE)
            {
                tbPrice.Value = market.LastPrice;
            }
            else if (m_priceType == OrderPriceType.LIMIT_PRICE && Price == 0.0)
            {
                tbPrice.Value = market.LastPrice;
            }
        }

        private void CodesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores a cleared selection and a reselect of the same code, so the price and
            // listeners are not reset for no change.
            if (codesComboBox.Instrument == null)
                return;

            if (m_currCode != null && m_currCode.code == codesComboBox.Instrument.code)
                return;

            OnChangedCode();
        }

        private void OnChangedCode()
        {
            m_currCode = codesComboBox.Instrument;
            // These limits belonged to the old instrument. Zero disables the price steppers until
            // UpdateMarket brings new ones.
            m_upperLimitPrice = 0.0;
            m_lowerLimitPrice = 0.0;

            if (m_priceType == OrderPriceType.LIMIT_PRICE)
            {
                // Clearing the price lets the next UpdateMarket fill it with the new instrument's
                // last price.
                Price = 0.0;
            }
            if (OnInstrumentChanged != null)
            {
                OnInstrumentChanged(m_currCode);
            }
        }


        private void PriceTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each item's Tag holds the integer of an OrderPriceType.
            int value = int.Parse(((ComboBoxItem)(this.priceTypeComboBox.SelectedItem)).Tag.ToString());
            m_priceType = (OrderPriceType)System.Enum.ToObject(typeof(OrderPriceType), value);
            // Enables only the box the chosen type reads: LIMIT_PRICE uses the typed price,
            // DUI_PRICE and LAST_PRICE use the offset, and ANY_PRICE uses neither. LAST_PRICE
            // keeps its price because UpdateMarket refills it.
            switch (m_priceType)
            {
                case OrderPriceType.LIMIT_PRICE:   //委托价
                {
                    tbPrice.Value = null;
                    tbPrice.IsEnabled = true;
                    AppendPriceTB.IsEnabled = false;
                    AppendPriceTB.Value = null;
                }
                break;
                case OrderPriceType.DUI_PRICE:    //对手价
                {
                    tbPrice.Value = null;
                    tbPrice.IsEnabled = false;
                    AppendPriceTB.IsEnabled = true;
                }
                break;
                case OrderPriceType.ANY_PRICE:     //市价
                {
                    tbPrice.Value = null;
                    tbPrice.IsEnabled = false;
                    AppendPriceTB.IsEnabled = false;
                    AppendPriceTB.Value = null;
                }
                break;
                case OrderPriceType.LAST_PRICE:     //最新价
                {
                    tbPrice.IsEnabled = false;
                    AppendPriceTB.IsEnabled = true;
                }
                break;
             }

            if (OnPriceTypeChanged != null)
            {
                OnPriceTypeChanged(m_priceType);
            }
        }

        private void TbVolume_OnUpClick(object sender, RoutedEventArgs e)
        {
            // Volume steps do nothing until an instrument is chosen. Upward steps stop at
            // maxLimitOrderVolume, e.g. 50 stays 50 when that is the maximum.
            if (m_currCode != null)
            {
                double res = tbVolume.Value.GetValueOrDefault() + 1.0;
                if (res > m_currCode.maxLimitOrderVolume) { 
                    res = m_currCode.maxLimitOrderVolume;
                }
                tbVolume.Value = res;
            }
        }

        private void TbVolume_OnDownClick(object sender, RoutedEventArgs e)
        {
            if (m_currCode != null)
            {
                double res = tbVolume.Value.GetValueOrDefault() - 1.0;
                // Never goes below zero.
                if (res < 0)
                {
                    res = 0;
                }
                tbVolume.Value = res;
            }
        }

        private void TbPrice_OnUpClick(object sender, RoutedEventArgs e)
        {
            // Steps only when a price type is selected, limits have arrived and the box already
            // holds a price. An empty box is not stepped.
            if (priceTypeComboBox.SelectedIndex != -1
                && m_upperLimitPrice != 0
                && m_currCode != null)
            {
                if (tbPrice.Value.HasValue)
                {
                    double res = tbPrice.Value.GetValueOrDefault() + m_currCode.priceTick;
                    // Clamped to the upper limit, e.g. tick 0.5, upper 100, price 99.8 gives
                    // 100.3, which becomes 100.
                    if (res > m_upperLimitPrice)
                    {
                        res = m_upperLimitPrice;
                    }
                    tbPrice.Value = res;
                }
            }
        }

        private void TbPrice_OnDownClick(object sender, RoutedEventArgs e)
        {
            // Uses the same gate as the up step, which checks the upper limit rather than the
            // lower one.
            if (priceTypeComboBox.SelectedIndex != -1
                && m_upperLimitPrice != 0
                && m_currCode != null)
            {
                if (tbPrice.Value.HasValue)
                {
                    double res = tbPrice.Value.GetValueOrDefault() - m_currCode.priceTick;
                    // Clamped to the lower limit.
                    if (res < m_lowerLimitPrice)
                    {
                        res = m_lowerLimitPrice;
                    }
                    tbPrice.Value = res;
                }
            }
        }

        private void AppendPriceTB_OnUpClick(object sender, RoutedEventArgs e)
        {
            // The offset moves by whole ticks, since PriceUnit multiplies it by priceTick. It has
            // no bound in either direction.
            double res = AppendPriceTB.Value.GetValueOrDefault() + 1;
            AppendPriceTB.Value = res;
        }

        private void AppendPriceTB_OnDownClick(object sender, RoutedEventArgs e)
        {
            double res = AppendPriceTB.Value.GetValueOrDefault() - 1;
            AppendPriceTB.Value = res;
        }

    }
}
