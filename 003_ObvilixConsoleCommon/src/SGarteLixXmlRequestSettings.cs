/*
 * Keeps the options of an updates request and turns text values into its enums without regard to
 * case. Any value that matches none of the enum names falls back to HTML for the response type and
 * to live for the testing code.
 */
using System;

namespace Obvilix.Console.Common
    {
        public struct SGarteLixXmlRequestSettings
        {
            public EUpdatesResponseType responseType;
            public EUpdatesTestingCode testingCode;
            public string emailAddressForErrors;
            public string languageOverride;

            public void SetResponseType(string value)
            {
                if (value.ToLower().Equals(EUpdatesResponseType.XML.ToString().ToLower() ) )
                {
                    this.responseType = EUpdatesResponseType.XML;
                }
                else
                {
                    this.responseType = EUpdatesResponseType.HTML;  // this is the default, we're handling HTML in the 'catch all'
                }
            }

            /// <summary>
            /// "TEST" or "Devt" match in any case; any other text, including an empty string,
            /// selects live.
            /// </summary>
            public void SetTestingCode( string value )
            {
                if (value.ToLower().Equals(EUpdatesTestingCode.test.ToString().ToLower()))
                {
                    this.testingCode = EUpdatesTestingCode.test;
                }
                else if (value.ToLower().Equals(EUpdatesTestingCode.devt.ToString().ToLower()))
                {
                    this.testingCode = EUpdatesTestingCode.devt;
                }
                else
                {
                    this.testingCode = EUpdatesTestingCode.live;
                }

            }
        };
    }
