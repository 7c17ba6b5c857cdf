namespace Footprint_Types
{
    /// <summary>
    /// What a footprint cell shows. `none` is a second name of not_used: the chart-type tables
    /// write not_used, the column counting reads none.
    /// </summary>
    public enum cell_values
    {
        not_used, volume_left, volume_right, delta_left, delta_right,
        delta_negative_left, delta_negative_right, delta_positive_left, delta_positive_right,
        ask_x_bid, bid_x_ask, ask_left, ask_right, bid_left, bid_right,
        ask_or_bid_left, ask_or_bid_right, no_value,
        none = not_used
    }

    /// <summary>How a footprint cell's background is filled, in the chart builder's list order.</summary>
    public enum cell_background
    {
        not_used, volumes_full_cell, delta_full_cell, ask_full_cell, bid_full_cell,
        volume_profile_left, volume_profile_right, delta_profile_left, delta_profile_right,
        delta_negative_left, delta_negative_right, delta_positive_left, delta_positive_right,
        ask_profile_left, ask_profile_right, bid_profile_left, bid_profile_right,
        ask_or_bid_left, ask_or_bid_right, ask_or_bid_full_cell
    }

    /// <summary>Which cells the custom candle covers.</summary>
    public enum cell_candle { all_cells, cell_1, cell_2, cell_3, cell_1_and_2, cell_2_and_3 }

    /// <summary>
    /// Where the native candle stands. None is 0 (tested as an int); Native is a second name of
    /// None.
    /// </summary>
    public enum candle_position
    {
        None = 0, Left, Right, After_First_Cell, After_Second_Cell, No_Candle_But_Space,
        Native = None
    }

    public enum cell_proportions { equal, first_cell_bigger, last_cell_bigger, middle_cell_bigger }

    /// <summary>Over which bars the maximum values that colour the cells are found.</summary>
    public enum max_values_calculation { current_session, previous_session, loaded_chart }

    /// <summary>Which cell values are written; the values button cycles through all five.</summary>
    public enum ValueToShow { all_values, indicator_and_high, indicator_only, high_values_only, no_values }

    /// <summary>The summary rows under the footprint; combo indexes are cast to it.</summary>
    public enum FootPrint_Summary_Indicator { Not_Used = 0, Volume, Delta, CumDelta, MinDelta, MaxDelta, Delta_V }
}
