<?xml version="1.0" encoding="utf-8"?>
<template>
  <maintemplate>[DATA]</maintemplate>
  <usertemplate>&lt;table class="udmDetail"&gt;&lt;tr&gt;&lt;td&gt;[Photo]&lt;/td&gt;&lt;td&gt;&lt;h2&gt;[Display Name]&lt;/h2&gt;[User Name]&lt;br /&gt;[Email]&lt;br /&gt;[FirstName] [LastName]&lt;br /&gt;[City]&lt;br /&gt;[vCard]&lt;/td&gt;&lt;/tr&gt;&lt;/table&gt;</usertemplate>
</template>
