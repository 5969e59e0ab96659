<?xml version="1.0" encoding="UTF-8"?>
<Labels>
  <Details>
    <display_name>Jane Doe</display_name>
    <address1>1 Main Street</address1>
    <address2></address2>
    <town>Cork</town>
    <postcode>T12 X8Y2</postcode>
  </Details>
</Labels>
