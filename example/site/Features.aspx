<%@ Page Language="C#" Inherits="Example.FeaturesPage" %>
