namespace TELTAFEN.Enums
{
    /// <summary>
    /// The comments give each system's meaning. The last four describe missing elements or an
    /// invalid level placement rather than a radiator arrangement.
    /// </summary>
    internal enum WindowSystemType
    {
        Coaxial,                //Соосная
        NonCoaxialOneRad,       //Несоосная, 1 радиатор
        NonCoaxialTwoRads,      //Несоосная, 2 радиатора
        OneOrTwoRads,           //Соосная/Несоосная, 1/2 радиатора
        NonTypicalSystem,       //Нетиповая система
        WindowWithoutRad,       //Окно без радиаторов
        RadWithoutWindow,       //Радиаторы без окна
        WithoutWinAndRad,       //Окна и радиаторы не найдены
        NotValid,               //Окно и радиатор ниже/выше уровня этажа
    }
}
