namespace APISerialPort
{
    /// <summary>
    /// 
    /// The StopBits of a Wrapper of a  Serial Port Settings
    /// 

    /// </summary>
    public enum StopBits
    {
        /// <summary>
        /// one StopBit
        /// </summary>
        one = 0,  //must be 0
        /// <summary>
        /// 1.5 StopBits
        /// </summary>
        onePointFive = 1,
        /// <summary>
        /// 2 StopBits
        /// </summary>
        two = 2,
       
    }
   
}
