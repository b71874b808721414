/*
 * Chooses the data template for a channel item. A template from the base selector wins; otherwise
 * a ChannelViewModel gets AudioChannelTemplate or VideoChannelTemplate by its Type.
 */
using Draridex.Framework;
using Draridex.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Draridex.Views
{
    public class ChannelTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AudioChannelTemplate
        {
            get;
            set;
        }

        public DataTemplate VideoChannelTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(Object item, DependencyObject container)
        {
            var template = base.SelectTemplate(item, container);
            // Any other item, or a type matching neither case, gives null, as does a template
            // property left unset.
            if(template is null)
            {
                if(item is ChannelViewModel channel)
                {
                    switch(channel.Type)
                    {
                        case ChannelType.Audio: template = AudioChannelTemplate; break;
                        case ChannelType.Video: template = VideoChannelTemplate; break;
                    }
                }
            }
            return template;
        }
    }
}
