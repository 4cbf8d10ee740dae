namespace GartaZo
{
    public class AudioTranscodingOptions
    {
        private AudioTranscodingOptionList option;
        private string value;

        public AudioTranscodingOptionList AudioTranscodingOptionList
        {
            get
            {
                return this.option;
            }
        }

        public string Value
        {
            get
            {
                return this.value;
            }
        }

        /// <summary>
        /// Base Class for bitrates and sample rates. Not needed to instantiate.
        /// </summary>
        /// <param name="audioTranscodingOptionList">Allows developers to select a certain optionList type</param>
        /// <param name="value">Integer value for both bitrates and sample rates.</param>
        public AudioTranscodingOptions(AudioTranscodingOptionList audioTranscodingOptionList, string value)
        {
            this.option = audioTranscodingOptionList;
            this.value = value;
        }

    }
}
