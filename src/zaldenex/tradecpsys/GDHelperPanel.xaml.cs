/*
 * Edits one GDGuardModel, covering the order-cancel conditions (timeout, price ticks, order-mode
 * timeout) and the price-chase mode with its tick offset, timeout and retry count. Init copies a
 * given model into a private instance and fills the controls. Checking a radio button records the
 * chosen chase type in a field. GetSetting reads the controls back into that same private instance
 * and returns it. SetMode only switches the order-mode cancel controls on or off.
 */
using VellaTro.gdsyn.model;
using VellaTro.utility;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace zaldenex.tradecpsys
{
    public partial class GDHelperPanel : UserControl
    {
        /// <summary>
        /// Shared by all instances and bumped by each constructor, so the panels get groups "GN-1",
        /// "GN-2" and so on; WPF radio buttons with the same GroupName uncheck each other across
        /// the window, and distinct names keep several panels independent.
        /// </summary>
        static int m_idx = 0;
        /// <summary>
        /// GetSetting returns this object itself, not a copy, so a later GetSetting call changes
        /// what an earlier caller received.
        /// </summary>
        GDGuardModel m_guardConfig = new GDGuardModel();
        /// <summary>
        /// Set by RadioButton_Checked, which runs when the user picks a mode or when Init's
        /// SetFollowPriceType checks a button; until then it holds the enum's zero value.
        /// </summary>
        GDGuardModel.FollowPriceType m_followPriceType;
        public GDHelperPanel()
        {
            InitializeComponent();
            int index = ++m_idx;
            string groupName = "GN-" + StringTools.ToString(index);
            BtnNoTrace.GroupName = groupName;
            BtnAnyPrice.GroupName = groupName;
            BtnLastPrice.GroupName = groupName;
            BtnDuiPrice.GroupName = groupName;
            BtnLimitPrice.GroupName = groupName;
        }

        public void Init(GDGuardModel guardModel)
        {
            // With a null model the controls keep their markup defaults and m_guardConfig stays a
            // freshly constructed model.
            if (guardModel == null)
                return;

            this.m_guardConfig.CopyFrom(guardModel);

            // Only positive values tick the box and fill the text; zero or negative leaves both
            // controls as they were.
            if (m_guardConfig.CancelByTimeout > 0)
            {
                ChkCancelOfTimeout.IsChecked = true;
                CancelByTimeout.Text = StringTools.ToString(m_guardConfig.CancelByTimeout);
            }

            if (m_guardConfig.CancelByPriceTick > 0)
            {
                ChkCancelOfPrice.IsChecked = true;
                CancelByPrice.Text = StringTools.ToString(m_guardConfig.CancelByPriceTick);
            }

            // -1 marks order-mode cancelling as off, and GetSetting writes -1 back when the box is
            // unchecked; any other value, 0 included, ticks the box.
            if (m_guardConfig.OrderModeCancelTimeout == -1)
            {
                ChkCancelOfOrderMode.IsChecked = false;
            }
            else
            {
                ChkCancelOfOrderMode.IsChecked = true;
                CancelByOrderMode.Text = StringTools.ToString(m_guardConfig.OrderModeCancelTimeout);
            }

            // Checking a radio button fires RadioButton_Checked, which may rewrite TraceRetryTimes
            // to "0" or "1"; the retry text is filled afterwards so the model's stored count wins
            // over that adjustment.
            SetFollowPriceType(m_guardConfig.OrderPriceType, m_guardConfig.AddPriceTick);

            TraceTimeout.Text = StringTools.ToString(m_guardConfig.OrderTimeout);
            TraceRetryTimes.Text = StringTools.ToString(m_guardConfig.RetryTimes);
        }

        /// <summary>
        /// In non-GWT mode the order-mode box is also unchecked, so the next GetSetting stores -1
        /// for OrderModeCancelTimeout.
        /// </summary>
        public void SetMode(bool isGWT)
        {
            //GWT模式能根据所有撤单设置进行下单
            if (isGWT)
            {
                ChkCancelOfTimeout.IsEnabled = true;
                CancelByTimeout.IsEnabled = true;
                ChkCancelOfPrice.IsEnabled = true;
                CancelByPrice.IsEnabled = true;
                ChkCancelOfOrderMode.IsEnabled = true;
                CancelByOrderMode.IsEnabled = true;
            }
            else
            {
                ChkCancelOfTimeout.IsEnabled = true;
                CancelByTimeout.IsEnabled = true;
                ChkCancelOfPrice.IsEnabled = true;
                CancelByPrice.IsEnabled = true;
                ChkCancelOfOrderMode.IsEnabled = false;
                ChkCancelOfOrderMode.IsChecked = false;
                CancelByOrderMode.IsEnabled = false;
            }
        }

        /// <summary>
        /// Zeroing here matters only if the box ends up unchecked, because GetSetting overwrites
        /// the value from the text box whenever the box is checked.
        /// </summary>
        private void CancelOfTimeout_Click(object sender, RoutedEventArgs e)
        {
            m_guardConfig.CancelByTimeout = 0;
        }

        private void CancelOfPrice_Click(object sender, RoutedEventArgs e)
        {
            m_guardConfig.CancelByPriceTick = 0;
        }

        //获取跟单参数
        public GDGuardModel GetSetting()
        {
            //撤单参数
            if (ChkCancelOfTimeout.IsChecked.GetValueOrDefault())
            {
                // When a box is unchecked the model keeps its current value: 0 if the click
                // handler ran, otherwise what Init copied.
                m_guardConfig.CancelByTimeout = StringTools.ToInt2(CancelByTimeout.Text);
            }
            if (ChkCancelOfPrice.IsChecked.GetValueOrDefault())
            {
                m_guardConfig.CancelByPriceTick = StringTools.ToInt2(CancelByPrice.Text);
            }
            if (ChkCancelOfOrderMode.IsChecked.GetValueOrDefault())
            {
                m_guardConfig.OrderModeCancelTimeout = StringTools.ToInt2(CancelByOrderMode.Text);
            }
            else
            {
                m_guardConfig.OrderModeCancelTimeout = -1;
            }

            //追价方式
            m_guardConfig.OrderPriceType = m_followPriceType;
            // The enum's zero value gets no retries, and its tick offset and order timeout are
            // left untouched.
            if (m_followPriceType == 0)
            {
                m_guardConfig.RetryTimes = 0;
            }
            else if (m_followPriceType == GDGuardModel.FollowPriceType.ANY_PRICE)
            {
                // Any-price chasing always uses exactly one retry, whatever the text says, and
                // reads neither a tick offset nor a timeout.
                m_guardConfig.RetryTimes = 1;
            }
            else
            {
                // Only the tick-offset modes read the offset, from the box of the selected mode,
                // plus the timeout and retry count; for example, LAST_PRICE with "2", "3" and "5"
                // in the boxes gives AddPriceTick 2, OrderTimeout 3 and RetryTimes 5.
                if (m_followPriceType == GDGuardModel.FollowPriceType.LAST_PRICE)
                {
                    m_guardConfig.AddPriceTick = StringTools.ToInt2(LastPrice_PlusTick.Text);
                }
                else if (m_followPriceType == GDGuardModel.FollowPriceType.DUI_PRICE)
                {
                    m_guardConfig.AddPriceTick = StringTools.ToInt2(DuiPrice_PlusTick.Text);
                }
                else if (m_followPriceType == GDGuardModel.FollowPriceType.LIMIT_PRICE)
                {
                    m_guardConfig.AddPriceTick = StringTools.ToInt2(LimitPrice_PlusTick.Text);
                }

                m_guardConfig.OrderTimeout = StringTools.ToInt2(TraceTimeout.Text);
                m_guardConfig.RetryTimes = StringTools.ToInt2(TraceRetryTimes.Text);
            }

            return m_guardConfig;
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Modes are told apart by control Name, so a radio button with any other name changes
            // nothing.
            RadioButton radioBtn = sender as RadioButton;
            if (radioBtn.Name.Equals("BtnNoTrace"))
            {
                m_followPriceType = GDGuardModel.FollowPriceType.UNKOWN;
                // No-trace forces the retry text to "0", while each chase mode below turns a zero
                // retry count into "1" and keeps any nonzero count.
                TraceRetryTimes.Text = "0";
            }
            else if (radioBtn.Name.Equals("BtnAnyPrice"))
            {
                m_followPriceType = GDGuardModel.FollowPriceType.ANY_PRICE;
                if (StringTools.ToInt(TraceRetryTimes.Text.Trim()) == 0)
                {
                    TraceRetryTimes.Text = "1";
                }
            }
            else if (radioBtn.Name.Equals("BtnLastPrice"))
            {
                m_followPriceType = GDGuardModel.FollowPriceType.LAST_PRICE;
                if (StringTools.ToInt(TraceRetryTimes.Text.Trim()) == 0)
                {
                    TraceRetryTimes.Text = "1";
                }
            }
            else if (radioBtn.Name.Equals("BtnDuiPrice"))
            {
                m_followPriceType = GDGuardModel.FollowPriceType.DUI_PRICE;
                if (StringTools.ToInt(TraceRetryTimes.Text.Trim()) == 0)
                {
                    TraceRetryTimes.Text = "1";
                }
            }
            else if (radioBtn.Name.Equals("BtnLimitPrice"))
            {
                m_followPriceType = GDGuardModel.FollowPriceType.LIMIT_PRICE;
                if (StringTools.ToInt(TraceRetryTimes.Text.Trim()) == 0)
                {
                    TraceRetryTimes.Text = "1";
                }
            }
        }

        /// <summary>
        /// Only the chosen mode's offset box is filled, and any value not listed, UNKOWN included,
        /// selects the no-trace button.
        /// </summary>
        void SetFollowPriceType(GDGuardModel.FollowPriceType followPrice, int priceTicks)
        {
            switch (followPrice)
            {
                case GDGuardModel.FollowPriceType.ANY_PRICE:
                    BtnAnyPrice.IsChecked = true;
                    break;
                case GDGuardModel.FollowPriceType.LAST_PRICE:
                    BtnLastPrice.IsChecked = true;
                    LastPrice_PlusTick.Text = StringTools.ToString(priceTicks);
                    break;
                case GDGuardModel.FollowPriceType.DUI_PRICE:
                    BtnDuiPrice.IsChecked = true;
                    DuiPrice_PlusTick.Text = StringTools.ToString(priceTicks);
                    break;
                case GDGuardModel.FollowPriceType.LIMIT_PRICE:
                    BtnLimitPrice.IsChecked = true;
                    LimitPrice_PlusTick.Text = StringTools.ToString(priceTicks);
                    break;
                default:
                    BtnNoTrace.IsChecked = true;
                    break;
            }
        }
    }
}
